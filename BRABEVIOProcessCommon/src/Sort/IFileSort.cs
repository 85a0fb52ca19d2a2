/*
 * Declares key-specification setup and sorting of an input file into an output file.
 */
namespace BRABEVIO.ProcessCommon.Sort
{
	public interface IFileSort
	{
        void Initialize(string sortKeySpec);
        bool SortFile(string filenameInput, string filenameOutput, ref FileSortStats sortStats);
	}
}
