/*
 * Runs DBLoad steps in a process named Load and checks the job log for load order, record counts,
 * dated-file lookup, parameter sets, failures and duplicate handling. RunJob writes the input
 * files, wraps the given step XML in a job, runs it and returns the log; Step wraps parameter XML
 * in a DBLoad step element. Each test builds its own InstallTree.
 */
using System.IO;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>
	/// DBLoad steps (programType="com" programName="DBLoad") in process Load, whose folder holds
	/// BillSummary (2 lines), BillDetail (3) and Ident (1), also dated 20240131.
	/// </summary>
	public class DBLoadJobTests
	{
		private static string RunJob(InstallTree tree, string steps)
		{
			string folder = Path.Combine(tree.ProcessFolder, "Load");
			Directory.CreateDirectory(folder);
			// The empty suffix writes the undated default files and _20240131 the dated set, with
			// 2, 3 and 1 lines.
			foreach (string suffix in new string[] { "", "_20240131" })
			{
				File.WriteAllText(Path.Combine(folder, "BillSummary" + suffix + ".txt"), "S1\nS2\n");
				File.WriteAllText(Path.Combine(folder, "BillDetail" + suffix + ".txt"), "D1\nD2\nD3\n");
				File.WriteAllText(Path.Combine(folder, "Ident" + suffix + ".txt"), "I1\n");
			}
			tree.WriteJob("DBLoad", "<Jobs processFolder=\"" + tree.ProcessFolder + "\"><Job id=\"DBLoad\" description=\"d\">"
				+ "<Process id=\"Load\" description=\"d\"><Steps>" + steps + "</Steps></Process></Job></Jobs>");
			// The run result is not checked; tests read the outcome from the log.
			tree.Run("DBLoad");
			return tree.JobLog("DBLoad");
		}

		private static string Step(string id, string parameters)
		{
			return "<Step id=\"" + id + "\" description=\"d\" type=\"Process\" programType=\"com\" programName=\"DBLoad\">"
				+ parameters + "</Step>";
		}

		[Fact]
		public void DefaultFilesLoadInOrderWithTheirCounts()
		{
			using (InstallTree tree = new InstallTree())
			{
				string log = RunJob(tree, Step("Load", "<Parameters />"));
				int summary = log.IndexOf("Summary load completed. 2 records loaded.");
				int detail = log.IndexOf("BillDetail load completed. 3 records loaded.");
				int ident = log.IndexOf("Ident load completed. 1 records loaded.");
				// Defaults load summary, then detail, then ident; a missing message gives -1 and
				// fails the order check.
				Assert.True(summary >= 0 && summary < detail && detail < ident, log);
				Assert.Contains("with return code 0", log);
			}
		}

		[Fact]
		public void DatedFilesOfTheLogDateLoadAndAMissingOneFails()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Both steps share the Load process; the first finds the 20240131 files, the
				// second looks for 20240201 files that were never written.
				string log = RunJob(tree, Step("Jan31", "<Parameters UseDatedFiles=\"true\" LogDate=\"20240131\" />")
					+ Step("Feb01", "<Parameters UseDatedFiles=\"true\" LogDate=\"20240201\" />"));
				Assert.Contains("'Ident_20240131.txt'", log);
				Assert.Contains("Ident load completed. 1 records loaded.", log);
				Assert.Contains("Step failed: BillSummary_20240201.txt file not found", log);
				Assert.Contains("with return code 16", log);
			}
		}

		[Fact]
		public void ParameterSetsLoadJustThoseAndSkipAnUnknownType()
		{
			using (InstallTree tree = new InstallTree())
			{
				string log = RunJob(tree, Step("Load", "<Parameters><Parameter LoadType=\"Ident\" FileName=\"Ident.txt\" />"
					+ "<Parameter LoadType=\"Bogus\" FileName=\"Ident.txt\" /></Parameters>"));
				// An unknown type is logged as an error without failing the step, and only the
				// listed Ident load runs.
				Assert.Matches(@"ERROR +Unknown load type 'Bogus'", log);
				Assert.Contains("Ident load completed. 1 records loaded.", log);
				Assert.DoesNotContain("Loading Summary", log);
				Assert.Contains("with return code 0", log);
			}
		}

		[Fact]
		public void AnUnreadableFileFailsTheStepAndStopsTheLaterLoads()
		{
			using (InstallTree tree = new InstallTree())
			{
				string log = RunJob(tree, Step("Load", "<Parameters><Parameter LoadType=\"Summary\" FileName=\"Missing.txt\" />"
					+ "<Parameter LoadType=\"Ident\" FileName=\"Ident.txt\" /></Parameters>"));
				Assert.Matches("Load of Summary file failed: .*Missing.txt", log);
				// The failed Summary load stops the step before the Ident set.
				Assert.DoesNotContain("Loading Ident", log);
				Assert.Contains("with return code 16", log);
			}
		}

		[Fact]
		public void ASecondLoadOfTheSameFileIsADuplicateUnlessAllowed()
		{
			using (InstallTree tree = new InstallTree())
			{
				string twice = "<Parameter LoadType=\"Summary\" FileName=\"BillSummary.txt\" /><Parameter LoadType=\"Summary\" FileName=\"BillSummary.txt\" />";
				string log = RunJob(tree, Step("Allowed", "<Parameters AllowDuplicates=\"true\">" + twice + "</Parameters>")
					+ Step("Refused", "<Parameters>" + twice + "</Parameters>"));
				// Splitting at the second step's heading separates the two steps' output.
				string allowed = log.Substring(0, log.IndexOf("Step Refused"));
				string refused = log.Substring(log.IndexOf("Step Refused"));
				// Splitting on the message and subtracting one counts its occurrences: both loads
				// of the 2-line file.
				Assert.Equal(2, allowed.Split(new string[] { "2 records loaded." }, System.StringSplitOptions.None).Length - 1);
				Assert.Contains("with return code 0", allowed);
				Assert.Contains("Summary load completed. 2 records loaded.", refused);
				// Without AllowDuplicates the first load succeeds and the second of the same file
				// is cancelled.
				Assert.Contains("Load of Summary file failed: Load cancelled:", refused);
				Assert.Contains("with return code 16", refused);
			}
		}
	}
}
