/*
 * Builds job XML in the test, runs it through an InstallTree and checks the output and job log for
 * a COM step that creates a component by ProgId and calls one method, and for a sort step that
 * sorts a text file. Job, Step and Write share the tree's process folder, so files written under
 * P1 are the ones the first process sees. Each argument to Job becomes its own process, while
 * steps concatenated into one string share a process.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>The caller's own component for the generic COM step, deployed into JobLibrary by the tests</summary>
	[ComVisible(true)]
	[ProgId("ComSteps.Joiner")]
	public class Joiner
	{
		/// <summary>
		/// Set by the COM step from a parameter written as 'Property:value'; Join places it between
		/// its arguments, so '-' with 'left' and 'right' gives 'left-right'.
		/// </summary>
		public string Separator { get; set; }

		public string Join(string first, string second)
		{
			return first + Separator + second;
		}

		public string Fail()
		{
			// Thrown on purpose so the step's method call fails and the step reports an execution
			// error.
			throw new InvalidOperationException("Joiner failed");
		}
	}

	/// <summary>The generic COM step (005) and the BRABEVIOSort step (008)</summary>
	public class ComStepTests
	{
		/// <summary>
		/// A job file with one process P&lt;n&gt; per entry, holding the given steps. The process folder is
		/// absolute: Mono's File.Exists does not map a relative path with a backslash.
		/// </summary>
		internal static string Job(InstallTree tree, string id, params string[] processSteps)
		{
			string processes = "";
			// Processes are numbered from 1, so the second argument becomes process P2.
			for (int i = 0; i < processSteps.Length; i++)
				processes += "<Process id='P" + (i + 1) + "'><Steps>" + processSteps[i] + "</Steps></Process>";
			return "<Jobs processFolder='" + tree.ProcessFolder + "'><Job id='" + id + "'>" + processes + "</Job></Jobs>";
		}

		internal static string Step(string id, string programName, string parameters)
		{
			// The parameters text is pasted in as raw attributes; an empty string yields a
			// Parameters element with none.
			return "<Step id='" + id + "' type='Process' programType='com' programName='" + programName + "'><Parameters " + parameters + "/></Step>";
		}

		/// <summary>Writes a file into the folder of process P&lt;n&gt;, returning its path</summary>
		internal static string Write(InstallTree tree, string process, string name, string text)
		{
			Directory.CreateDirectory(Path.Combine(tree.ProcessFolder, process));
			File.WriteAllText(Path.Combine(tree.ProcessFolder, process, name), text);
			return Path.Combine(tree.ProcessFolder, process, name);
		}

		[Fact]
		public void GenericComStepSetsPropertiesAndLogsTheMethodResult()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Copying the test assembly into JobLibrary is what lets the step find Joiner by
				// its ProgId.
				File.Copy(typeof(Joiner).Assembly.Location, Path.Combine(tree.JobLibrary, "ComSteps.Tests.dll"));
				tree.WriteJob("Com", Job(tree, "Com", Step("J", "ComSteps.Joiner", "Method='Join' Separator='Property:-' First='left' Second='right'")));
				RunResult run = tree.Run("Com");
				Assert.True(run.Output.Contains("Completed job Com successfully"), run.ToString());
				string log = tree.JobLog("Com");
				Assert.Contains("Property: 'separator'='-'", log);
				Assert.Contains("Return value is 'left-right'", log);
			}
		}

		[Fact]
		public void GenericComStepFailsForAnUnknownProgIdAndAThrowingMethod()
		{
			using (InstallTree tree = new InstallTree())
			{
				File.Copy(typeof(Joiner).Assembly.Location, Path.Combine(tree.JobLibrary, "ComSteps.Tests.dll"));
				// Two processes with one step each, and both failures show in the count of 2
				// errors.
				tree.WriteJob("Com", Job(tree, "Com", Step("U", "ComSteps.Nothing", "Method='Join'"), Step("F", "ComSteps.Joiner", "Method='Fail'")));
				RunResult run = tree.Run("Com");
				Assert.Contains("Completed job Com with 2 errors", run.Output);
				string log = tree.JobLog("Com");
				Assert.Contains("Step failed: Unable to get COM class 'ComSteps.Nothing' type information.", log);
				Assert.Contains("**Error executing method: ", log);
			}
		}

		[Fact]
		public void SortStepSortsDetailInPlaceAndANamedFile()
		{
			using (InstallTree tree = new InstallTree())
			{
				string detail = Write(tree, "P1", "Detail.txt", "b\nc\na\n");
				string named = Write(tree, "P1", "Named.txt", "2\n1\n");
				// Step D names no input and sorts Detail.txt in place; step N sorts Named.txt.
				tree.WriteJob("Sort", Job(tree, "Sort", Step("D", "BRABEVIOSort", "") + Step("N", "BRABEVIOSort", "InputFileName='Named.txt'")));
				RunResult run = tree.Run("Sort");
				Assert.True(run.Output.Contains("Completed job Sort successfully"), run.ToString());
				Assert.Equal(new[] { "a", "b", "c" }, File.ReadAllLines(detail));
				Assert.Equal(new[] { "1", "2" }, File.ReadAllLines(named));
				// The expected text joins the process folder with a slash and the file name with a
				// backslash, as the step logs it.
				Assert.Contains("InputFileName:     '" + tree.ProcessFolder + @"/P1\Detail.txt'", tree.JobLog("Sort"));
				Assert.Contains("OutputFileName:    '" + tree.ProcessFolder + @"/P1\Named.txt'", tree.JobLog("Sort"));
			}
		}

		[Fact]
		public void SortStepFailsWhenTheInputExistsNowhere()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Missing.txt is never written, so the step fails and the job counts one error.
				tree.WriteJob("Sort", Job(tree, "Sort", Step("M", "BRABEVIOSort", "InputFileName='Missing.txt'")));
				RunResult run = tree.Run("Sort");
				Assert.Contains("Completed job Sort with 1 error", run.Output);
				Assert.Contains("Step failed: Unable to locate input file '" + tree.ProcessFolder + @"/P1\Missing.txt'", tree.JobLog("Sort"));
			}
		}
	}
}
