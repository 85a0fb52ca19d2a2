using System.IO;
using Xunit;
using static BRABEVIO.Process.Tests.ComStepTests;

namespace BRABEVIO.Process.Tests
{
	/// <summary>The BRABEVIOAcct (006) and BRABEVIOBill (007) steps and singleprocessstep</summary>
	public class BillingStepTests
	{
		/// <summary>
		/// The first record has two identifiers and two resources, giving two detail lines. In the
		/// second record the empty end date and end time take the start's, and the quoted account
		/// value keeps its comma.
		/// </summary>
		private const string CSR =
			"Exch,20261201,20261201,00:00:00,23:59:59,1,2,Account,A2,User,bob,2,MBX,3,MSG,1.5\n" +
			"Exch,20261202,,08:00:00,,1,1,Account,\"A1, x\",1,MBX,2\n";
		/// <summary>
		/// There is one line per resource, and the amounts 3 + 1.5 + 2 = 6.5 give the summary
		/// total.
		/// </summary>
		private static readonly string[] Detail = {
			"Account=A2;User=bob,Exch,20261201,20261201,MBX,3",
			"Account=A2;User=bob,Exch,20261201,20261201,MSG,1.5",
			"Account=A1, x,Exch,20261202,20261202,MBX,2" };

		[Fact]
		public void AcctStepTurnsACsrFileIntoDetail()
		{
			using (InstallTree tree = new InstallTree())
			{
				Write(tree, "P1", "CurrentCSR.txt", CSR);
				tree.WriteJob("Acct", Job(tree, "Acct", Step("A", "BRABEVIOAcct", "")));
				RunResult run = tree.Run("Acct");
				Assert.True(run.Output.Contains("Completed job Acct successfully"), run.ToString());
				Assert.Equal(Detail, File.ReadAllLines(Path.Combine(tree.ProcessFolder, "P1", "Detail.txt")));
				// The logged path is expected with "/" after the process folder and "\" before the
				// file name.
				Assert.Contains("OutputFileName:    '" + tree.ProcessFolder + @"/P1\Detail.txt'", tree.JobLog("Acct"));
			}
		}

		[Fact]
		public void BillStepTurnsDetailIntoTheBillFiles()
		{
			using (InstallTree tree = new InstallTree())
			{
				Write(tree, "P1", "Detail.txt", string.Join("\n", Detail));
				tree.WriteJob("Bill", Job(tree, "Bill", Step("B", "BRABEVIOBill", "")));
				RunResult run = tree.Run("Bill");
				Assert.True(run.Output.Contains("Completed job Bill successfully"), run.ToString());
				AssertBillFiles(Path.Combine(tree.ProcessFolder, "P1"), Detail);
			}
		}

		[Fact]
		public void AcctAndBillStepsFailWhenTheirInputIsMissing()
		{
			using (InstallTree tree = new InstallTree())
			{
				// No CurrentCSR.txt is written and None.txt does not exist, so each step fails
				// once, yet the job still completes and reports two errors.
				tree.WriteJob("Miss", Job(tree, "Miss", Step("A", "BRABEVIOAcct", ""), Step("B", "BRABEVIOBill", "InputFileName='None.txt'")));
				RunResult run = tree.Run("Miss");
				Assert.Contains("Completed job Miss with 2 errors", run.Output);
				Assert.Contains("**BRABEVIOAcct was unable to read '" + tree.ProcessFolder + @"/P1\CurrentCSR.txt'", tree.JobLog("Miss"));
				Assert.Contains("**BRABEVIOBill was unable to read '" + tree.ProcessFolder + @"/P2\None.txt'", tree.JobLog("Miss"));
			}
		}

		[Fact]
		public void SingleProcessStepRunsAcctSortAndBill()
		{
			using (InstallTree tree = new InstallTree())
			{
				Write(tree, "P1", "CurrentCSR.txt", CSR);
				tree.WriteJob("Single", Job(tree, "Single", "<Step id='S' type='Process' programType='com' programName='singleprocessstep'/>"));
				RunResult run = tree.Run("Single");
				Assert.True(run.Output.Contains("Completed job Single successfully"), run.ToString());
				// The positions of the three generated steps in the output prove they ran in the
				// order acct, sort, bill.
				int acct = run.Output.IndexOf("Step CIMSACCT_S"), sort = run.Output.IndexOf("Step CIMSSORT_S"), bill = run.Output.IndexOf("Step CIMSBILL_S");
				Assert.True(0 <= acct && acct < sort && sort < bill, run.Output);
				// The sort step orders the detail lines ordinally, and "Account=A1, x" sorts
				// before "Account=A2".
				AssertBillFiles(Path.Combine(tree.ProcessFolder, "P1"), new[] { Detail[2], Detail[0], Detail[1] });
			}
		}

		private static void AssertBillFiles(string folder, string[] detail)
		{
			Assert.Equal(new[] { "3,6.5" }, File.ReadAllLines(Path.Combine(folder, "BillSummary.txt")));
			Assert.Equal(detail, File.ReadAllLines(Path.Combine(folder, "BillDetail.txt")));
			// Bill drops the last five fields and rejoins the rest with commas, so the pair
			// "Account=A1, x" survives whole; the pairs are distinct and ordinally sorted.
			Assert.Equal(new[] { "Account=A1, x", "Account=A2", "User=bob" }, File.ReadAllLines(Path.Combine(folder, "Ident.txt")));
		}
	}
}
