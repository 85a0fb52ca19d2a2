/*
 * Builds small job files in a throwaway install tree and runs them through the built
 * JobRunner.exe. Each test then checks exit codes, console output, job logs or files left behind,
 * covering results, filters, dates, inactive items, comments, defaults, macros, generated files
 * and log settings. Job XML is assembled by string concatenation: CleanStep makes a CleanupScan
 * step that carries its DaysToRetainFiles parameter, Process wraps steps, and WriteJob puts the
 * jobs under a Jobs root that points at the tree's process folder. RulesStepRunner is copied into
 * the tree's job library by one test so that a job step can load it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using BRABEVIO.Process.Interfaces;
using BRABEVIO.Process.Tests;
using Xunit;

namespace BRABEVIO.Process.JobRunnerRules.Tests
{
	/// <summary>An interface of the step assembly below, which JobRun passes over when it looks for the runner</summary>
	public interface IRulesGreeting
	{
		string Greeting { get; }
	}

	/// <summary>The step runner of this assembly, deployed into JobLibrary by the tests as StepRunRules.dll</summary>
	public class RulesStepRunner : JobStepRunner, IRulesGreeting
	{
		public string Greeting
		{
			get { return "Hello from the rules step"; }
		}

		public override void Initialize(ParameterItems configurationParameters)
		{
		}

		public override int Execute(ParameterItems stepParameters)
		{
			// AStepAssemblyWithAnInterfaceRuns looks for this text in the job log, and the return
			// value of 0 lets that run end with exit code 0.
			OnMessage(new JobStepMsgEventArgs(Greeting));
			return 0;
		}

		public override void Dispose()
		{
		}
	}

	/// <summary>The JobRunner rules, each checked on a job file run through the built JobRunner.exe</summary>
	public class JobRunnerRulesTests
	{
		/// <summary>
		/// These attributes are shared by every CleanupScan step here and are spliced in right
		/// after the step id.
		/// </summary>
		const string Clean = "type='Process' programType='net' programName='CleanupScan'";

		static string CleanStep(string id, string extra = "")
		{
			// extra is appended straight after Clean, so it must begin with a space, as "
			// active='false'" does. For example, CleanStep("S1") gives <Step id='S1'
			// type='Process' programType='net' programName='CleanupScan'><Parameters
			// DaysToRetainFiles='30' /></Step>.
			return "<Step id='" + id + "' " + Clean + extra + "><Parameters DaysToRetainFiles='30' /></Step>";
		}

		static string Process(string id, string steps, string extra = "")
		{
			// extra follows the closing quote of the id directly, so it also needs its own leading
			// space.
			return "<Process id='" + id + "'" + extra + "><Steps>" + steps + "</Steps></Process>";
		}

		/// <summary>Writes the job file with an absolute processFolder (Mono maps backslashes only in full paths)</summary>
		static void WriteJob(InstallTree tree, string name, string jobs)
		{
			tree.WriteJob(name, "<Jobs processFolder='" + tree.ProcessFolder + "'>" + jobs + "</Jobs>");
		}

		static int Count(string text, string what)
		{
			// The text is escaped so that characters like dots and quotes count literally, and
			// matches don't overlap: "aaaa" holds two of "aa", not three.
			return Regex.Matches(text, Regex.Escape(what)).Count;
		}

		static string Day(DateTime d)
		{
			// Uses invariant month abbreviations, so 1 March 2024 gives "2024-Mar-01", the form
			// the Date Range line is checked against.
			return d.ToString("yyyy-MMM-dd", DateTimeFormatInfo.InvariantInfo);
		}

		[Fact]
		public void ExitCodeIsZeroEightOrSixteenAndAFailureIsNotLoweredByALaterWarning()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Ok has a complete cleanup step, and Fail's step has no DaysToRetainFiles. Warn
				// copies a pattern that matches no file, with continueOnError set.
				WriteJob(tree, "Codes",
					"<Job id='Ok'>" + Process("P", CleanStep("Clean")) + "</Job>" +
					"<Job id='Fail'>" + Process("P", "<Step id='NoDays' " + Clean + "><Parameters /></Step>") + "</Job>" +
					"<Job id='Warn'>" + Process("P", "<Step id='Copy' type='Process' programType='net' programName='FileTransfer'>" +
						"<Parameters type='windows' continueOnError='true' /><Parameters from='%ProcessFolder%\\none*.txt' to='%ProcessFolder%\\out.txt' /></Step>") + "</Job>");
				Directory.CreateDirectory(Path.Combine(tree.ProcessFolder, "P"));

				// Run one job at a time, a success gives 0 and a warning alone gives 8.
				Assert.Equal(0, tree.Run("Codes", "Ok").ExitCode);
				RunResult warn = tree.Run("Codes", "Warn");
				Assert.True(warn.ExitCode == 8, warn.ToString());
				// With no filter all three jobs run, and the 16 from Fail must survive Warn's 8
				// coming after it in the file.
				RunResult all = tree.Run("Codes");
				Assert.True(all.ExitCode == 16, all.ToString());
				Assert.Contains("Completed job Fail with 1 error", all.Output);
				Assert.Contains("Completed job Warn with 1 warning", all.Output);
			}
		}

		[Fact]
		public void ProcessThatThrowsFailsTheRunAndStopOnProcessFailureSkipsLaterProcesses()
		{
			using (InstallTree tree = new InstallTree())
			{
				// The Broken step names a program with no runner, so it throws; Later is an
				// ordinary cleanup process after it. Both jobs hold the same processes and differ
				// only in stopOnProcessFailure.
				string processes = Process("Broken", "<Step id='NoRunner' type='Process' programType='net' programName='Missing' />") +
					Process("Later", CleanStep("Clean"));
				WriteJob(tree, "Stop", "<Job id='Stop' stopOnProcessFailure='true'>" + processes + "</Job><Job id='Go'>" + processes + "</Job>");

				// With stopOnProcessFailure set, the run ends with 16, Later never starts, and the
				// job log records the cancellation.
				RunResult stop = tree.Run("Stop", "Stop");
				Assert.True(stop.ExitCode == 16, stop.ToString());
				Assert.DoesNotContain("Process Later", stop.Output);
				Assert.Contains("Cancelling job because step failed.", tree.JobLog("Stop"));

				// Without the flag, Later still runs and completes, yet the earlier failure keeps
				// the exit code at 16.
				RunResult go = tree.Run("Stop", "Go");
				Assert.True(go.ExitCode == 16, go.ToString());
				Assert.Contains("Process Later completed", go.Output);
			}
		}

		[Fact]
		public void DateArgumentsAndKeywordsGiveOnePassPerDayWithThatLogDate()
		{
			using (InstallTree tree = new InstallTree())
			{
				// joblogShowStepParameters puts each step's expanded parameters in the job log,
				// which is how the %LogDate% value of each pass is seen.
				WriteJob(tree, "Dates", "<Job id='Dates' joblogShowStepParameters='true'>" +
					Process("P", "<Step id='Clean' " + Clean + "><Parameters DaysToRetainFiles='30' Day='day %LogDate%' /></Step>") + "</Job>");

				// The three All arguments leave job, process and step unfiltered, and the two
				// dates form an inclusive range, so 1 to 3 March gives three passes.
				RunResult range = tree.Run("Dates", "All", "All", "All", "20240301", "20240303");
				Assert.True(range.ExitCode == 0, range.ToString());
				Assert.Equal(3, Count(range.Output, "Running job Dates"));
				string log = tree.JobLog("Dates");
				foreach (string d in new[] { "20240301", "20240302", "20240303" })
					Assert.Contains("'Day'='day " + d + "'", log);
				// LogDate is itself listed among the parameters; the middle day of the range
				// appears there.
				Assert.Contains("'LogDate'='20240302'", log);

				// A single date argument gives exactly one pass.
				Assert.Equal(1, Count(tree.Run("Dates", "All", "All", "All", "20240301").Output, "Running job Dates"));

				DateTime today = DateTime.Today;
				// CURDAY is today's date, shown as a one-day range from today through today, run
				// once.
				RunResult curday = tree.Run("Dates", "All", "All", "All", "CURDAY");
				Assert.Contains("Date Range:    " + Day(today) + " through " + Day(today), curday.Output);
				Assert.Equal(1, Count(curday.Output, "Running job Dates"));

				RunResult preday = tree.Run("Dates", "All", "All", "All", "PREDAY");
				Assert.Contains("Date Range:    " + Day(today.AddDays(-1)) + " through " + Day(today.AddDays(-1)), preday.Output);

				// DayOfWeek counts from Sunday as 0, so subtracting it lands on this week's
				// Sunday; a Wednesday (3) steps back three days. curwek, given in lower case, then
				// covers Sunday through Saturday in seven passes.
				DateTime sunday = today.AddDays(-(int)today.DayOfWeek);
				RunResult curwek = tree.Run("Dates", "All", "All", "All", "curwek");
				Assert.Contains("Date Range:    " + Day(sunday) + " through " + Day(sunday.AddDays(6)), curwek.Output);
				Assert.Equal(7, Count(curwek.Output, "Running job Dates"));
			}
		}

		/// <summary>
		/// The placeholders are filled by WriteFilterJob. Sleeping is an inactive job that holds a
		/// process with one step.
		/// </summary>
		const string FilterJobs =
			"<Job id='Filt'>{A}{B}{Idle}</Job><Job id='Sleeping' active='false'>{Z}</Job>";

		static void WriteFilterJob(InstallTree tree)
		{
			// Process A has two active steps and one inactive step, B has one step, and the Idle
			// process is inactive. Folders are made only for A and B, the processes that run.
			WriteJob(tree, "Filt", FilterJobs
				.Replace("{A}", Process("A", CleanStep("S1") + CleanStep("S2") + CleanStep("Off", " active='false'")))
				.Replace("{B}", Process("B", CleanStep("S3")))
				.Replace("{Idle}", Process("Idle", CleanStep("S4"), " active='false'"))
				.Replace("{Z}", Process("Z", CleanStep("S5"))));
			foreach (string p in new[] { "A", "B" })
				Directory.CreateDirectory(Path.Combine(tree.ProcessFolder, p));
		}

		[Fact]
		public void FiltersSelectByNameInAnyCaseAndAFilterMatchingNothingFails()
		{
			using (InstallTree tree = new InstallTree())
			{
				WriteFilterJob(tree);
				// The filters are given in lower case against the ids Filt, A and S2, so matching
				// ignores case; only step S2 of process A runs.
				RunResult one = tree.Run("Filt", "filt", "a", "s2");
				Assert.True(one.ExitCode == 0, one.ToString());
				Assert.Contains("Step S2", one.Output);
				Assert.DoesNotContain("Step S1", one.Output);
				Assert.DoesNotContain("Process B", one.Output);

				// A step filter that matches nothing leaves no runnable job, and the run ends with
				// 16.
				RunResult none = tree.Run("Filt", "Filt", "A", "nosuch");
				Assert.Equal(16, none.ExitCode);
				Assert.Contains("There are no jobs that can be run.", none.Output);
			}
		}

		[Fact]
		public void CommentsInTheJobFileAreSkipped()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Comments sit at three levels: among jobs, among steps, and inside a step before
				// its Parameters.
				WriteJob(tree, "Notes", "<!-- nightly --><Job id='Notes'><Process id='P'><Steps><!-- first -->" +
					"<Step id='Clean' " + Clean + "><!-- a month --><Parameters DaysToRetainFiles='30' /></Step></Steps></Process></Job>");
				RunResult run = tree.Run("Notes");
				Assert.True(run.ExitCode == 0, run.ToString());
				Assert.Contains("Step Clean", run.Output);
			}
		}

		/// <summary>The parser closes the job file, so a step may replace it with a newer copy</summary>
		[Fact]
		public void AStepCanReplaceItsOwnJobFile()
		{
			using (InstallTree tree = new InstallTree())
			{
				// This is the file the runner reads the job from, and the step below overwrites it
				// while the job is running.
				string jobFile = Path.Combine(tree.Root, "JobFiles", "Refresh.xml");
				// Copy puts new.xml from the process folder over the running job file, and
				// overwrite='true' lets it replace the existing copy.
				WriteJob(tree, "Refresh", "<Job id='Refresh'>" + Process("P", "<Step id='Copy' type='Process' programType='net' programName='FileTransfer'>" +
					"<Parameters type='windows' /><Parameters from='%ProcessFolder%\\new.xml' to='%BRABEVIOInstallLocation%\\JobFiles\\Refresh.xml' overwrite='true' /></Step>") + "</Job>");
				Directory.CreateDirectory(Path.Combine(tree.ProcessFolder, "P"));
				File.WriteAllText(Path.Combine(tree.ProcessFolder, "P", "new.xml"), "<Jobs />");

				RunResult run = tree.Run("Refresh");
				Assert.True(run.ExitCode == 0, run.ToString());
				// Reading the copied text back shows the replacement took place during the run.
				Assert.Equal("<Jobs />", File.ReadAllText(jobFile));
			}
		}

		/// <summary>A step assembly may define interfaces beside its runner</summary>
		[Fact]
		public void AStepAssemblyWithAnInterfaceRuns()
		{
			using (InstallTree tree = new InstallTree())
			{
				// The test assembly itself is deployed under that name, and the step below, with
				// program 'Rules', expects this file to supply its runner.
				File.Copy(typeof(RulesStepRunner).Assembly.Location, Path.Combine(tree.JobLibrary, "StepRunRules.dll"));
				WriteJob(tree, "Own", "<Job id='Own'>" + Process("P", "<Step id='Greet' type='Process' programType='net' programName='Rules' />") + "</Job>");
				RunResult run = tree.Run("Own");
				Assert.True(run.ExitCode == 0, run.ToString());
				// The greeting reaches the job log through the OnMessage call in
				// RulesStepRunner.Execute.
				Assert.Contains("Hello from the rules step", tree.JobLog("Own"));
			}
		}

		[Fact]
		public void InactiveJobsProcessesAndStepsDoNotRun()
		{
			using (InstallTree tree = new InstallTree())
			{
				// The filter job is reused here with no filter arguments, so every active item
				// runs.
				WriteFilterJob(tree);
				RunResult run = tree.Run("Filt");
				Assert.True(run.ExitCode == 0, run.ToString());
				foreach (string ran in new[] { "Step S1", "Step S2", "Step S3" })
					Assert.Contains(ran, run.Output);
				// The inactive step Off, the inactive process Idle with its step S4, and the
				// inactive job Sleeping must all be absent from the output.
				foreach (string idle in new[] { "Step Off", "Process Idle", "Step S4", "Running job Sleeping" })
					Assert.DoesNotContain(idle, run.Output);
				// Naming the inactive job explicitly still leaves nothing to run.
				Assert.Contains("There are no jobs that can be run.", tree.Run("Filt", "Sleeping").Output);
			}
		}

		/// <summary>Defaults and macros reach the CleanupScan step Look; Copy copies a generated file</summary>
		[Fact]
		public void DefaultsMacrosAndGeneratedFilesReachTheSteps()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Job Defaults give Color and Size, the process Defaults override Size, and a
				// Default element limited to CleanupScan gives Only.
				WriteJob(tree, "Mac", "<Job id='Mac' joblogShowStepParameters='true'>" +
					"<Defaults Color='job' Size='job'><Default programName='CleanupScan' Only='cs' /></Defaults>" +
					"<Process id='Gen'><Defaults Size='process' /><Steps>" +
					"<Step id='Look' " + Clean + "><Parameters DaysToRetainFiles='30' Color='step' Names='%JobName%/%ProcessName%/%StepName%' Folders='%ProcessFolder%|%BRABEVIOInstallLocation%|%TEMP%' /></Step>" +
					"<Step id='Copy' type='Process' programType='net' programName='FileTransfer'><Parameters type='windows' />" +
					"<Parameters from='%ProcessFolder%\\gen.txt' to='%ProcessFolder%\\copy.txt' />" +
					"<GenerateExternalFile filename='gen.txt' autoRemove='true'>%JobName% %StepName% %LogDate%</GenerateExternalFile>" +
					"<GenerateExternalFile filename='keep.txt'>kept</GenerateExternalFile></Step>" +
					"</Steps></Process></Job>");
				RunResult run = tree.Run("Mac", "All", "All", "All", "20240301");
				Assert.True(run.ExitCode == 0, run.ToString());
				string log = tree.JobLog("Mac");

				// Defaults reach steps lacking the parameter; program defaults only that program
				Assert.Contains("'Color'='step'", log);
				// Look sets Color='step' itself, so the job's Color appears once, for Copy.
				Assert.Equal(1, Count(log, "'Color'='job'"));
				// Both steps take Size from the process, whose value wins over the job's, so 'job'
				// never appears for Size.
				Assert.Equal(2, Count(log, "'Size'='process'"));
				Assert.DoesNotContain("'Size'='job'", log);
				// Only reaches the CleanupScan step Look and not the FileTransfer step Copy.
				Assert.Equal(1, Count(log, "'Only'='cs'"));

				// Macros expand in parameter values
				Assert.Contains("'Names'='Mac/Gen/Look'", log);
				// %ProcessFolder% becomes the Gen folder under the tree's process folder,
				// %BRABEVIOInstallLocation% the tree root, and %TEMP% the tree's temp folder.
				Assert.Contains("'Folders'='" + Path.Combine(tree.ProcessFolder, "Gen") + "|" + tree.Root + "|" + tree.Temp + "'", log);

				// A generated file is written expanded before the step and removed only with autoRemove
				string folder = Path.Combine(tree.ProcessFolder, "Gen");
				// copy.txt holds "Mac Copy 20240301": gen.txt was written with its macros expanded
				// before Copy ran, and %StepName% names the step that owns the file.
				Assert.Equal("Mac Copy 20240301", File.ReadAllText(Path.Combine(folder, "copy.txt")));
				// With autoRemove, gen.txt is deleted after the step, while keep.txt, which lacks
				// that flag, stays.
				Assert.False(File.Exists(Path.Combine(folder, "gen.txt")));
				Assert.Equal("kept", File.ReadAllText(Path.Combine(folder, "keep.txt")));
			}
		}

		[Fact]
		public void JobLogsFollowTheTextAndXmlSettings()
		{
			using (InstallTree tree = new InstallTree())
			{
				// Xml adds an XML log beside the text log, and Quiet turns off the text log.
				WriteJob(tree, "Logs",
					"<Job id='Xml' joblogWriteToXMLFile='true'>" + Process("P", CleanStep("Clean")) + "</Job>" +
					"<Job id='Quiet' joblogWriteToTextFile='false'>" + Process("P", CleanStep("Clean")) + "</Job>");
				RunResult run = tree.Run("Logs");
				Assert.True(run.ExitCode == 0, run.ToString());

				string text = tree.JobLog("Xml");
				foreach (string line in new[] { "Job Xml", "Process P", "Step Clean", "Cleanup arguments:", "Job Xml completed" })
					Assert.Contains(line, text);
				// Logs live under LogFiles/<job id>, and exactly one XML file is expected from
				// this single run.
				string[] xml = Directory.GetFiles(Path.Combine(tree.Root, "LogFiles", "Xml"), "*.xml");
				Assert.Single(xml);
				XmlDocument doc = new XmlDocument();
				doc.Load(xml[0]);
				// In the XML log, Step nests inside Process, inside Job, under the BRABEVIOJobLog
				// root.
				XmlNode step = doc.SelectSingleNode("/BRABEVIOJobLog/Job[@name='Xml']/Process/Step");
				Assert.NotNull(step);
				Assert.Contains("Cleanup arguments:", step.InnerText);

				Assert.Contains("Completed job Quiet successfully", run.Output);
				// With its text log off, Quiet gets no log folder, though the console still
				// reports its success.
				Assert.False(Directory.Exists(Path.Combine(tree.Root, "LogFiles", "Quiet")));
			}
		}
	}
}
