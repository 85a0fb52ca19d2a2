// Stand-in for the BRABEVIOSort COM engine (ProgID BrabevioSort.CTextFileSort), outside code that
// StepRunComBRABEVIOSort drives through COMClassInstance: it sorts the lines of a text file.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BrabevioSort
{
	[ComVisible(true)]
	[ProgId("BrabevioSort.CTextFileSort")]
	public class CTextFileSort
	{
		public string InputFileName { get; set; }
		public string OutputFileName { get; set; }

		/// <summary>Sorts the input's lines (ordinal) into the output, which may be the input; false when the input cannot be read</summary>
		public bool Sort()
		{
			string[] lines;
			try
			{
				lines = File.ReadAllLines(InputFileName);
			}
			catch (IOException)
			{
				return false;
			}
			Array.Sort(lines, StringComparer.Ordinal);
			File.WriteAllLines(OutputFileName, lines);
			return true;
		}
	}
}
