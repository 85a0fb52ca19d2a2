/*
 * Checks ServerFolder and ServerFolderCollection from both the CleanupScan and the Scan step
 * assemblies, reached through extern aliases because each assembly defines the same type names.
 * Each object is built while ServerA holds one log, the log is removed, and after Refresh the file
 * list must be null and the collection must still count ServerA once.
 */
extern alias cleanup;
extern alias scan;
using System.IO;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>The server folders that CleanupScan (004) and Scan (011) list, refreshed after the folder changed</summary>
	public class ServerFolderTests
	{
		[Fact]
		public void RefreshDropsRemovedFilesAndListsEachSubfolderOnce()
		{
			// A random folder under the temp path stands in as the process folder, so the test
			// leaves no trace elsewhere.
			string process = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string server = Directory.CreateDirectory(Path.Combine(process, "ServerA")).FullName;
			try
			{
				File.WriteAllText(Path.Combine(server, "a_20240105.log"), "A1\n");
				cleanup::BRABEVIO.Process.StepRunners.ServerFolder cleanupFolder = new cleanup::BRABEVIO.Process.StepRunners.ServerFolder(process, "ServerA");
				scan::BRABEVIO.Process.StepRunners.ServerFolder scanFolder = new scan::BRABEVIO.Process.StepRunners.ServerFolder(process, "ServerA");
				cleanup::BRABEVIO.Process.StepRunners.ServerFolderCollection cleanupFolders = new cleanup::BRABEVIO.Process.StepRunners.ServerFolderCollection(process);
				scan::BRABEVIO.Process.StepRunners.ServerFolderCollection scanFolders = new scan::BRABEVIO.Process.StepRunners.ServerFolderCollection(process);
				// The file is deleted after construction, so only Refresh can see the change.
				File.Delete(Path.Combine(server, "a_20240105.log"));

				cleanupFolder.Refresh();
				scanFolder.Refresh();
				cleanupFolders.Refresh(process);
				scanFolders.Refresh(process);

				Assert.Null(cleanupFolder.FolderFilenames);
				Assert.Null(scanFolder.FolderFilenames);
				Assert.Equal(1, cleanupFolders.Count);
				Assert.Equal(1, scanFolders.Count);
			}
			finally
			{
				// The finally block removes the temporary process folder even when an assertion
				// fails.
				Directory.Delete(process, true);
			}
		}
	}
}
