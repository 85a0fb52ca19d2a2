/*
 * Each test starts JobRunner.exe under Mono in a fresh InstallTree copy, then checks the exit
 * code, the text on standard output and standard error, and any files and job log the run leaves
 * behind. Every refused start here is expected to exit with 16, while a completed job exits with
 * 0.
 */
using System;
using System.IO;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>The command line, finding and validating the job file, and the example job</summary>
	public class JobRunnerStartTests
	{
		[Fact]
		public void HelpAndArgumentErrorsPrintUsageAndFail()
		{
			using (InstallTree tree = new InstallTree())
			{
				RunResult help = tree.Run("/?");
				Assert.Equal(16, help.ExitCode);
				Assert.Contains("Usage is:", help.Error);

				// Seven arguments are more than the command line accepts, and the usage text must
				// still follow the error.
				RunResult tooMany = tree.Run("a", "b", "c", "d", "e", "f", "g");
				Assert.Equal(16, tooMany.ExitCode);
				Assert.Contains("Too many arguments", tooMany.Error);
				Assert.Contains("Usage is:", tooMany.Error);

				// The fifth argument is read as the start date, so "notadate" must fail to parse
				// instead of being ignored.
				RunResult badDate = tree.Run("a", "All", "All", "All", "notadate");
				Assert.Equal(16, badDate.ExitCode);
				Assert.Contains("Unable to parse the start date", badDate.Error);
				Assert.Contains("Usage is:", badDate.Error);
			}
		}

		[Fact]
		public void JobFileThatBreaksTheSchemaIsRefused()
		{
			using (InstallTree tree = new InstallTree())
			{
				// This Job element has no id attribute and holds an unknown child, so schema
				// validation must fail and the message must name 'id'.
				tree.WriteJob("Bad", "<Jobs><Job description='no id'><Unknown/></Job></Jobs>");
				RunResult run = tree.Run("Bad");
				Assert.Equal(16, run.ExitCode);
				Assert.Contains("Failed to validate job file", run.Error);
				Assert.Contains("'id'", run.Error);
			}
		}

		[Fact]
		public void ExampleJobFoundByBareNameCleansItsProcessFolder()
		{
			using (InstallTree tree = new InstallTree())
			{
				File.Copy(Path.Combine(InstallTree.BuiltInstall(), "JobFiles", "Example.xml"), Path.Combine(tree.Root, "JobFiles", "Example.xml"));
				// Example.xml's process folder is this fixed path outside the tree, and it
				// outlives the tree, so it is removed first to make the file checks reflect only
				// this run.
				string folder = "/tmp/BRABEVIOExample/Cleanup";
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
				RunResult run = tree.Run("Example");
				Assert.True(run.ExitCode == 0, run.ToString());
				Assert.Contains(Path.Combine(tree.Root, "JobFiles", "Example.xml"), run.Output);
				Assert.Contains("Running job Example", run.Output);
				Assert.Contains("Process Cleanup", run.Output);
				Assert.Contains("Step CleanupScan", run.Output);
				Assert.Contains("with return code 0", run.Output);
				Assert.Contains("Completed job Example successfully", run.Output);

				// Because the folder was deleted above, New_ with today's yyyyMMdd date can exist
				// only if the run made it, and the file dated 20000101 must be gone with its
				// removal logged.
				Assert.False(File.Exists(Path.Combine(folder, "Old_20000101.txt")));
				Assert.True(File.Exists(Path.Combine(folder, "New_" + DateTime.Today.ToString("yyyyMMdd") + ".txt")));
				Assert.Contains("Removed file 'Old_20000101.txt'", tree.JobLog("Example"));
			}
		}
	}
}
