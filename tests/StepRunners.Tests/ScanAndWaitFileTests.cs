/*
 * Builds job files with one process per id/steps pair and runs them through JobRunner to check two
 * steps. Scan joins one day's log from each server folder, and WaitFile polls for a file until a
 * timeout. The checks look at the console summary, the job log and the files left in the process
 * folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>The Scan (011) and WaitFile (013) steps run from job files</summary>
	public class ScanAndWaitFileTests
	{
		/// <summary>A job of one process per (id, steps) pair, each step of type Process</summary>
		private static string Job(InstallTree tree, string job, params string[] processes)
		{
			string xml = "<Jobs processFolder='" + tree.ProcessFolder + "'><Job id='" + job + "' description='d'>";
			// processes alternates id and steps, so i advances by two, and the array must hold an
			// even count.
			for (int i = 0; i < processes.Length; i += 2)
				xml += "<Process id='" + processes[i] + "' description='d'><Steps>" + processes[i + 1] + "</Steps></Process>";
			tree.WriteJob(job, xml + "</Job></Jobs>");
			return job;
		}

		private static string Step(string id, string program, string parameters)
		{
			// The Parameters start tag is left open. The caller's text must close it with '>' and
			// may add child elements before </Parameters>.
			return "<Step id='" + id + "' description='d' type='Process' programType='net' programName='" + program + "'><Parameters " + parameters + "</Parameters></Step>";
		}

		/// <summary>Scanner files of ServerA and ServerB (the 5th and 4th, ServerB the 5th only) and of the Old folder</summary>
		private static string ScanFolder(InstallTree tree, string process)
		{
			// File names carry the day as yyyyMMdd, which is how a LogDate selects one file per
			// folder.
			string folder = Path.Combine(tree.ProcessFolder, process);
			foreach (string server in new string[] { "ServerA", "ServerB", "Old" })
				Directory.CreateDirectory(Path.Combine(folder, server));
			File.WriteAllText(Path.Combine(folder, "ServerA", "a_20240105.log"), "A1\nA2\n");
			File.WriteAllText(Path.Combine(folder, "ServerA", "a_20240104.log"), "A-4th\n");
			File.WriteAllText(Path.Combine(folder, "ServerB", "b_20240105.log"), "B1\n");
			File.WriteAllText(Path.Combine(folder, "Old", "o_20240105.log"), "OLD\n");
			return folder;
		}

		[Fact]
		public void ScanJobConsolidatesTheDayOfEachServerFolderButTheExcludedOne()
		{
			using (InstallTree tree = new InstallTree())
			{
				string folder = ScanFolder(tree, "Scan");
				// The leading '>' closes Parameters, then adds the two exclusions as child
				// Parameter elements.
				string exclude = "><Parameter ExcludeFolder='Old' /><Parameter ExcludeFile='*.bak' />";
				// Both steps write into the process folder: without RetainFileDate the output is
				// CurrentCSR.txt, and with it the output is the date-named 20240105CSR.txt.
				RunResult run = tree.Run(Job(tree, "ScanDay", "Scan",
					Step("Current", "Scan", "LogDate='20240105'" + exclude)
					+ Step("Dated", "Scan", "LogDate='20240105' RetainFileDate='true'" + exclude)));
				Assert.Contains("Completed job ScanDay successfully", run.Output);
				Assert.Contains("Scan arguments:", tree.JobLog("ScanDay"));
				Assert.Contains("Excluding folder 'Old'", tree.JobLog("ScanDay"));
				foreach (string output in new string[] { "CurrentCSR.txt", "20240105CSR.txt" })
				{
					string[] lines = File.ReadAllLines(Path.Combine(folder, output));
					// The lines are sorted because their order across folders is not asserted;
					// Old's line must be absent.
					Array.Sort(lines);
					Assert.Equal(new string[] { "A1", "A2", "B1" }, lines);
				}
			}
		}

		[Fact]
		public void ScanMissingDayFailsUnlessMissingFilesAreAllowed()
		{
			using (InstallTree tree = new InstallTree())
			{
				ScanFolder(tree, "Strict");
				string folder = ScanFolder(tree, "Scan");
				// Day 4 exists only in ServerA. The Strict process fails with 16, while Scan,
				// which allows missing files, logs a warning, returns 8 and still consolidates
				// ServerA's line.
				RunResult run = tree.Run(Job(tree, "ScanMissing",
					"Strict", Step("Scan", "Scan", "LogDate='20240104' ExcludeFolder='Old'>"),
					"Scan", Step("Scan", "Scan", "LogDate='20240104' ExcludeFolder='Old' AllowMissingFiles='true'>")));
				string log = tree.JobLog("ScanMissing");
				Assert.Contains("Unable to consolidate: Missing file in folder 'ServerB' for 20240104", log);
				Assert.Contains("with return code 16", run.Output);
				Assert.Matches(@"WARNING +Missing file in folder 'ServerB' for 20240104", log);
				Assert.Contains("with return code 8", run.Output);
				Assert.Equal(new string[] { "A-4th" }, File.ReadAllLines(Path.Combine(folder, "CurrentCSR.txt")));
			}
		}

		[Fact]
		public async Task WaitFileJobSucceedsWhenTheFileArrives()
		{
			using (InstallTree tree = new InstallTree())
			{
				string file = Path.Combine(Directory.CreateDirectory(Path.Combine(tree.ProcessFolder, "Input")).FullName, "input.txt");
				Job(tree, "WaitInput", "Input", Step("Wait", "WaitFile", "FileName='input.txt' TimeoutSeconds='60' IntervalSeconds='1'>"));
				// The file appears about three seconds into a 60-second wait that polls each
				// second.
				Task later = Task.Run(async () => { await Task.Delay(3000); File.WriteAllText(file, "x"); });
				RunResult run = tree.Run("WaitInput");
				// The task is awaited so that an error writing the file shows up in the test.
				await later;
				Assert.Contains("Completed job WaitInput successfully", run.Output);
				Assert.Contains("input.txt' is there.", tree.JobLog("WaitInput"));
			}
		}

		[Fact]
		public void WaitFileFailsWhenTheWaitRunsOutAndAtOnceWithoutFileName()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Timeout waits 2 seconds for a file that is never made. NoName has no FileName,
				// and the log shows the missing parameter instead of its 600-second wait running
				// out.
				RunResult run = tree.Run(Job(tree, "WaitFail",
					"Timeout", Step("Wait", "WaitFile", "FileName='never.txt' TimeoutSeconds='2' IntervalSeconds='1'>"),
					"NoName", Step("Wait", "WaitFile", "TimeoutSeconds='600'>")));
				string log = tree.JobLog("WaitFail");
				Assert.Contains("never.txt' did not arrive within 2 seconds.", log);
				Assert.Contains("The FileName parameter was not specified.", log);
				Assert.DoesNotContain("with return code 0", run.Output);
				// The two failures count as two errors of one job.
				Assert.Contains("Completed job WaitFail with 2 errors", run.Output);
			}
		}
	}
}
