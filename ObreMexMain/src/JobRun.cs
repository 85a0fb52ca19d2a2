/*
 * Runs one configured job from start to finish. RunJob opens the job loggers and raises a
 * job-start event, then checks the job and its data source. It walks the job's processes and their
 * steps in order, skipping any that are inactive or do not match the name filters given to the
 * constructor. For each step it layers defaults into the parameters, expands macros and sets the
 * priority class, then hands the parameters to a JobStepRunner found in, or added to, the
 * runStepList cache of dynamically loaded assemblies. Events nest as job, process and step,
 * warning and error counts roll up from process to job, and the cache lasts across RunJob calls
 * until Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Reflection;

using BRABEVIO.Process.Interfaces;
using BRABEVIO.ProcessCommon;
using static BRABEVIO.ProcessCommon.BRABEVIOInfo;
using BRABEVIO.ProcessCommon.Date;
using BRABEVIO.ProcessCommon.Global;
using BRABEVIO.ProcessCommon.Trace;
using BRABEVIO.ProcessCommon.Win32;
using BRABEVIO.ProcessCommon.JobLogger;
using BRABEVIOInfo = BRABEVIO.ProcessCommon.BRABEVIOInfo;
using JobLogger = BRABEVIO.ProcessCommon.JobLogger;

namespace BRABEVIO.Process.JobRunner
{
	/// <summary>
	/// This class encapsulates methods and data to run a single job.
	/// </summary>
	public class JobRun : IDisposable
	{
		/// <summary>
		/// Signatures for the six lifecycle notifications: job delegates carry JobRunEventArgs,
		/// process delegates JobRunProcessEventArgs and step delegates JobRunStepEventArgs.
		/// </summary>
		public delegate void JobEndEventHandler(object sender, JobRunEventArgs e);
		public delegate void JobProcessEndEventHandler(object sender, JobRunProcessEventArgs e);
		public delegate void JobProcessStartEventHandler(object sender, JobRunProcessEventArgs e);
		public delegate void JobStartEventHandler(object sender, JobRunEventArgs e);
		public delegate void JobStepEndEventHandler(object sender, JobRunStepEventArgs e);
		public delegate void JobStepStartEventHandler(object sender, JobRunStepEventArgs e);

		/// <summary>
		/// Guards Dispose so the cached step runners are disposed at most once.
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// Cache of RunStepStateEntry objects, one per loaded step runner, matched by ProgramType
		/// and ProgramName. RunJob fills it, it is kept across calls, and only Dispose releases the
		/// runner instances it holds.
		/// </summary>
		private ArrayList runStepList     = new ArrayList();
		/// <summary>
		/// Both filters are compared case-insensitively with process and step names; "All" in any
		/// casing lets every item through, while a null filter lets none through.
		/// </summary>
		private string    processNameFilter = "All";
		private string    stepNameFilter    = "All";
		/// <summary>
		/// DateTime.MinValue means no override; any other value is pushed into every step as a
		/// LogDate parameter.
		/// </summary>
		private DateTime  logDate           = DateTime.MinValue;

		/// <summary>
		/// Constructs job which includes all processes and steps
		/// </summary>
		public JobRun() : this("All","All")
		{
		}

		/// <summary>
		/// Constructs job with filter specification
		/// </summary>
		/// <param name="processNameFilter">process name to inlcude; 'All' for all</param>
		/// <param name="stepNameFilter">step name to include; 'All' for all</param>
		public JobRun(string processNameFilter, 
			          string stepNameFilter)
		{
			BRABEVIOTrace.WriteEntry("JobRun constructed, processfilter={0}, stepfilter={1}",
				                 processNameFilter,
				                 stepNameFilter);
			// Filters are stored as given and only interpreted inside RunJob, so a name that
			// matches nothing just makes every process or step be skipped.
			this.processNameFilter = processNameFilter;
			this.stepNameFilter    = stepNameFilter;
		}

		/// <summary>
		/// Private backing delegates for the public events below; the explicit add and remove
		/// accessors change them under lock(this), so concurrent subscribers do not overwrite each
		/// other's handlers.
		/// </summary>
		event JobStartEventHandler JobStartEventHandlerObj   = null;
		event JobEndEventHandler   JobEndEventHandlerObj     = null;
		event JobStepStartEventHandler  JobStepStartEventHandlerObj    = null;
		event JobStepEndEventHandler    JobStepEndEventHandlerObj      = null;
		event JobProcessStartEventHandler JobProcessStartEventHandlerObj = null;
		event JobProcessEndEventHandler   JobProcessEndEventHandlerObj   = null;

		/// <summary>
		/// Raised once per RunJob, after the loggers are set up and before the job's Active flag is
		/// checked.
		/// </summary>
		public event JobStartEventHandler JobStartEvent
		{
			add 
			{
				lock (this) 
				{ 
					JobStartEventHandlerObj += value;
				}
			}
			remove 
			{ 
				lock (this) 
				{
					JobStartEventHandlerObj -= value;
				}
			}
		}

		/// <summary>
		/// Raised once per RunJob on each return path: inactive job, invalid data source or normal
		/// completion. It receives the same args object as the start event, with TimeEnd and the
		/// totals filled in.
		/// </summary>
		public event JobEndEventHandler JobEndEvent
		{
			add 
			{
				lock (this) 
				{ 
					JobEndEventHandlerObj += value;
				}
			}
			remove 
			{ 
				lock (this) 
				{
					JobEndEventHandlerObj -= value;
				}
			}
		}

		/// <summary>
		/// Raised before each active, filter-matching step is executed, once its parameters and
		/// runner settings are built.
		/// </summary>
		public event JobStepStartEventHandler JobStepStartEvent
		{
			add 
			{
				lock (this) 
				{ 
					JobStepStartEventHandlerObj += value;
				}
			}
			remove 
			{ 
				lock (this) 
				{
					JobStepStartEventHandlerObj -= value;
				}
			}
		}

		/// <summary>
		/// Raised from a finally block, so it fires for a step whether it succeeded, returned a
		/// failure code or threw.
		/// </summary>
		public event JobStepEndEventHandler JobStepEndEvent
		{
			add 
			{
				lock (this) 
				{ 
					JobStepEndEventHandlerObj += value;
				}
			}
			remove
			{ 
				lock (this) 
				{
					JobStepEndEventHandlerObj -= value;
				}
			}
		}

		/// <summary>
		/// Raised for each active, filter-matching process after the job defaults have been merged
		/// into it.
		/// </summary>
		public event JobProcessStartEventHandler JobProcessStartEvent
		{
			add 
			{
				lock (this) 
				{ 
					JobProcessStartEventHandlerObj += value;
				}
			}
			remove 
			{ 
				lock (this) 
				{
					JobProcessStartEventHandlerObj -= value;
				}
			}
		}

		/// <summary>
		/// Raised from a finally block for each process that reached its start event, including
		/// those abandoned because their folder could not be created.
		/// </summary>
		public event JobProcessEndEventHandler JobProcessEndEvent
		{
			add 
			{
				lock (this)
				{ 
					JobProcessEndEventHandlerObj += value;
				}
			}
			remove 
			{ 
				lock (this)
				{
					JobProcessEndEventHandlerObj -= value;
				}
			}
		}

		/// <summary>
		/// Each On method traces the call and invokes the backing delegate only when something is
		/// subscribed; being protected virtual, a subclass can override it.
		/// </summary>
		protected virtual void OnJobStart(JobRunEventArgs e)
		{
			BRABEVIOTrace.WriteEntry("OnJobStart called");
			if (JobStartEventHandlerObj != null)
			{
				JobStartEventHandlerObj(this, e);
			}
		}

		protected virtual void OnJobEnd(JobRunEventArgs e)
		{
			BRABEVIOTrace.WriteEntry("OnJobEnd called");
			if (JobEndEventHandlerObj != null)
			{
				JobEndEventHandlerObj(this, e);
			}
		}

		protected virtual void OnJobStepStart(JobRunStepEventArgs e)
		{
			BRABEVIOTrace.WriteEntry("OnJobStepStart called");
			if (JobStepStartEventHandlerObj != null)
			{
				JobStepStartEventHandlerObj(this, e);
			}
		}

		protected virtual void OnJobStepEnd(JobRunStepEventArgs e)
		{
			BRABEVIOTrace.WriteEntry("OnJobStepEnd called");
			if (JobStepEndEventHandlerObj != null)
			{
				JobStepEndEventHandlerObj(this, e);
			}
		}

		protected virtual void OnJobProcessStart(JobRunProcessEventArgs e)
		{
			BRABEVIOTrace.WriteEntry("OnJobProcessStart called");
			if (JobProcessStartEventHandlerObj != null)
			{
				JobProcessStartEventHandlerObj(this, e);
			}
		}

		protected virtual void OnJobProcessEnd(JobRunProcessEventArgs e)
		{
			BRABEVIOTrace.WriteEntry("OnJobProcessEnd called");
			if (JobProcessEndEventHandlerObj != null)
			{
				JobProcessEndEventHandlerObj(this, e);
			}
		}
	
		/// <summary>
		/// The LogDate for the job log
		/// </summary>
		public DateTime LogDate
		{
			get
			{
				return logDate;
			}
			// Only the date part is used; RunJob writes it as yyyyMMdd into each step's LogDate
			// parameter.
			set
			{
				BRABEVIOTrace.WriteEntry("LogDate set to " + value.ToString("yyyyMMdd"));
				logDate = value;
			}
		}

		/// <summary>
		/// Runs a defined JobItem
		/// </summary>
		/// <param name="job">an instance of a JobItem</param>
		public void RunJob(JobItem job, out IList joblogFilenames)
		{
			// Loggers are set up before OnJobStart so that job-log entries from handlers and later
			// steps have a target, and every early return below still raises OnJobEnd.
			BRABEVIOTrace.SectionStart("RunJob");

			BRABEVIOTrace.SectionStart("Job Information");
			BRABEVIOTrace.WriteEntry("Name:                          " + job.Name);
			BRABEVIOTrace.WriteEntry("Description:                   " + job.Description);
			BRABEVIOTrace.WriteEntry("Active:                        " + job.Active);
			BRABEVIOTrace.WriteEntry("DataSourceId:                  " + job.DataSourceId);
			BRABEVIOTrace.WriteEntry("JobLogShowStepOutput:          " + job.JobLogShowStepOutput);
			BRABEVIOTrace.WriteEntry("JobLogShowStepParameters:      " + job.JobLogShowStepParameters);
			BRABEVIOTrace.WriteEntry("JobLogWriteToDB:               " + job.JobLogWriteToDB);
			BRABEVIOTrace.WriteEntry("JobLogWriteToTextFile:         " + job.JobLogWriteToTextFile);
			BRABEVIOTrace.WriteEntry("JobLogWriteToXMLFile:          " + job.JobLogWriteToXMLFile);
			BRABEVIOTrace.WriteEntry("ProcessFolderIsUserDefined:    " + job.ProcessFolderIsUserDefined);
			BRABEVIOTrace.WriteEntry("ProcessFolderPath:             " + job.ProcessFolderPath);
			BRABEVIOTrace.WriteEntry("ProcessItems Count:            " + job.ProcessItems.Count);
			BRABEVIOTrace.WriteEntry("ProcessPriorityClass:          " + job.ProcessPriorityClass);
			BRABEVIOTrace.WriteEntry("SmtpSendJobLog:                " + job.SmtpSendJobLog);
			BRABEVIOTrace.WriteEntry("SmtpFrom:                      " + job.SmtpFrom);
			BRABEVIOTrace.WriteEntry("SmtpTo:                        " + job.SmtpTo);
			BRABEVIOTrace.WriteEntry("SmtpServer:                    " + job.SmtpServer);
			BRABEVIOTrace.WriteEntry("StepItems Count:               " + job.StepItems.Count);
			BRABEVIOTrace.WriteEntry("StopOnProcessFailure:          " + job.StopOnProcessFailure);
			BRABEVIOTrace.SectionEnd("Job Information");

			bool continueProcessing = true;

			// log handling

			// clear log in case leftovers from another job
			joblogFilenames = new ArrayList();
			
			// The job logger is reached through static calls and so is shared; clearing it drops
			// loggers registered by an earlier run, which would otherwise also receive this job's
			// entries.
			JobLogger.JobLogger.JobLoggerClear();

			// set up text logging

			if (job.JobLogWriteToTextFile)
			{
				BRABEVIOTrace.WriteEntry("Job logger text file enabled");

				// Declared outside the try so the catch can report the path, which is still empty
				// if the failure came before the name was built.
				string logfile = "";
				
				try
				{
					// Logs go under InstallLocation\LogFiles\<job name>, and the folder is created
					// when it does not exist.
					string logFileFolder = Path.Combine(Path.Combine(BRABEVIOInfo.Admin.InstallLocation,"LogFiles"),job.Name);
					
					if (!Directory.Exists(logFileFolder))
					{
						Directory.CreateDirectory(logFileFolder);
					}
					
					// The name is the local start time in the pattern yyyyMMdd_HHmmss.txt, so
					// names have one-second resolution.
					logfile = System.IO.Path.Combine(logFileFolder,System.DateTime.Now.ToString("yyyyMMdd_HHmmss")+".txt");
					
					// Windows Native Text file
					
					IJobLogger wtLogger = new JobLoggerTextFile();
					
					wtLogger.Open(logfile);
					
					JobLogger.JobLogger.JobLoggerAdd(wtLogger);
					
					// Only the text log path is reported to the caller through joblogFilenames and
					// then to the start event; the XML log path is not.
					joblogFilenames.Add(logfile);

					BRABEVIOTrace.WriteEntry("Job logger text filename added: {0}",logfile);
				}
				catch (Exception exc)
				{
					BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Error opening text log file {0}:{1}",logfile,exc.Message);
					
					// The error also goes to standard error because, at this point, no job logger
					// has been added yet.
					Console.Error.WriteLine("Error opening text log file {0}: {1}",logfile,exc.Message);
				
					// require at least one form of logging, so include standard output
					
					JobLogger.JobLogger.JobLoggerAdd(new JobLoggerStdOut());

				}			
			}
			else
			{
				BRABEVIOTrace.WriteEntry("Job logger text file disabled");
			}
			
			// set up XML logging
			
			if (job.JobLogWriteToXMLFile)
			{
				BRABEVIOTrace.WriteEntry("Job logger xml file enabled");

				string logfile="";
				
				try
				{
					// The XML branch builds its own path and reads DateTime.Now again, so its time
					// stamp can differ from the text log's by a second.
					string logFileFolder = Path.Combine(Path.Combine(BRABEVIOInfo.Admin.InstallLocation,"LogFiles"),job.Name);
					
					if (!Directory.Exists(logFileFolder))
					{
						Directory.CreateDirectory(logFileFolder);
					}
					
					// Custom XML log format
					logfile = System.IO.Path.Combine(logFileFolder,System.DateTime.Now.ToString("yyyyMMdd_HHmmss")+".xml");

					IJobLogger xmlLogger = new JobLoggerXML();
					
					xmlLogger.Open(logfile);
					
					JobLogger.JobLogger.JobLoggerAdd(xmlLogger);
				}
				catch (Exception exc)
				{
					// Unlike the text branch, a failure here adds no fallback logger; it is only
					// traced and printed.
					BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Error opening XML log file '{0}: {1}",logfile,exc.Message);
					
					Console.Error.WriteLine("Error opening XML log file '{0}: {1}",logfile,exc.Message);
				}
			}
			else
			{
				BRABEVIOTrace.WriteEntry("Job logger xml file disabled");
			}
			
			// One args object serves both the start and end events of the job; ErrorCount and
			// WarningCount later collect the process totals.
			JobRunEventArgs jobStartArgs = new JobRunEventArgs(job,System.DateTime.Now);

			jobStartArgs.ErrorCount   = 0;
			jobStartArgs.WarningCount = 0;

			// The names are copied into the event args' own LogFilenames list.
			for (int i=0; i<joblogFilenames.Count; i++)
			{
				jobStartArgs.LogFilenames.Add(joblogFilenames[i]);
			}

			OnJobStart(jobStartArgs);

			// An inactive job still gets a matching end event, with zero counts, after its loggers
			// were opened.
			if (!job.Active)
			{
				BRABEVIOTrace.WriteEntry("Job is not active");
				BRABEVIOTrace.SectionEnd("RunJob");
				jobStartArgs.TimeEnd = DateTime.Now;
				OnJobEnd(jobStartArgs);
				return;
			}

			// This only logs the error and the run continues; the process loop below records the
			// outcome if nothing runs.
			if (!job.AtLeastOneItemActive)
			{
				BRABEVIOTrace.WriteEntry("No items in job active");
				BRABEVIOTrace.SectionEnd("RunJob");
				JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Error,"No items in job active");
			}

			// Stays null when the process folder is user-defined; each later use of the data
			// source first checks for null.
			DataSource dataSource = null;

			if (!job.ProcessFolderIsUserDefined)
			{
				BRABEVIOTrace.WriteEntry("Retrieving data source info for id " + job.DataSourceId);

				// The refresh loads the data source settings before CheckIfValid, which signals an
				// invalid source by throwing.
				dataSource = new BRABEVIO.ProcessCommon.BRABEVIOInfo.DataSource(job.DataSourceId);

				dataSource.RefreshDataSourceInfo();

				try
				{
					dataSource.CheckIfValid();
				}
				catch (Exception e)
				{
					BRABEVIOTrace.WriteEntry(TraceLevel.Info,"DSN Name: " + dataSource.DsnName);
					BRABEVIOTrace.WriteEntry(TraceLevel.Info, "DSN UID: " + dataSource.DsnUID);
					// The password is masked in the trace, here and in the data source section
					// below.
					BRABEVIOTrace.WriteEntry(TraceLevel.Info, "DSN PWD: ********");
					BRABEVIOTrace.WriteEntry(TraceLevel.Info, "DSN Param: " + dataSource.DsnParameters);					
					BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Data source is not valid");
					BRABEVIOTrace.SectionEnd("RunJob");
					JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Error,"  The data source is invalid for job '{0}': {1}",job.Name,e.Message);
				
					// Distinguishes a blank id from a wrong one so the log shows which case
					// applies.
					if (job.DataSourceId == null || job.DataSourceId.Length == 0)
					{
						JobLogger.JobLogger.WriteEntry("  The data source id is not defined");
					}
					else
					{
						JobLogger.JobLogger.WriteEntry("  The data source id is '{0}'",job.DataSourceId);
					}

					JobLogger.JobLogger.WriteEntry("  The data source name is '{0}', user is '{1}'",dataSource.DsnName,dataSource.DsnUID);

					// An invalid data source counts as one job error and ends the run before any
					// process starts.
					jobStartArgs.TimeEnd = DateTime.Now;
					jobStartArgs.ErrorCount += 1;
					OnJobEnd(jobStartArgs);
					return;
				}
			}
			else
			{
				BRABEVIOTrace.WriteEntry("Process folder is user-defined");
			}

			BRABEVIOTrace.WriteEntry("Process folder is " + job.ProcessFolderPath); 
			JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Info,"  Process Folder is '{0}'", job.ProcessFolderPath);
			JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Info,"  Data Source Id is '{0}'", job.DataSourceId);
			if (dataSource != null)
			{
				BRABEVIOTrace.SectionStart("Data source Info");
				BRABEVIOTrace.WriteEntry("DsnName:           " + dataSource.DsnName);
				BRABEVIOTrace.WriteEntry("DsnUID:            " + dataSource.DsnUID);
				BRABEVIOTrace.WriteEntry("DsnPWD:            ********");
				BRABEVIOTrace.WriteEntry("DsnParameters:     " + dataSource.DsnParameters);
				BRABEVIOTrace.WriteEntry("ConnectionString:  ********");
				BRABEVIOTrace.SectionEnd("Data source Info");	
				JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Info,"  Data Source Name is '{0}'", dataSource.DsnName);
			}

			// The first job default named logdate, in any casing, becomes the fallback LogDate for
			// steps that get none from their parameters or defaults.
			string jobLogDate = null;

			foreach (DefaultItem dfltJobItem in job.DefaultItems)
			{
				if (dfltJobItem.Name.ToLower() == "logdate")
				{
					jobLogDate = dfltJobItem.Value;
					BRABEVIOTrace.WriteEntry("Job log date set using job default: " + jobLogDate);
					break;
				}
			}

			bool foundOneActiveProcess = false;

			// The filter is checked before continueProcessing, so processes that fail the filter
			// are skipped with a trace even after a stop was requested. An active, matching
			// process sets foundOneActiveProcess even if none of its steps runs.
			foreach (ProcessItem process in job.ProcessItems)
			{
				// Example: filter "load" matches a process named "Load", filter "ALL" matches
				// every process, and a null filter skips them all.
				if (processNameFilter == null || 
				   (processNameFilter.ToLower() != "all" 
				     && processNameFilter.ToLower() != process.Name.ToLower()))
				{
					BRABEVIOTrace.WriteEntry("Process {0} does not match filter {1}",process.Name,processNameFilter);
					continue;
				}

				if (!continueProcessing)
				{
					BRABEVIOTrace.WriteEntry("continueProcessing has been set false, exiting process loop");
					break;
				}

				// Each process starts at success with zero counts; RunJob does not change
				// CompletionCode afterwards, only the counts and TimeEnd.
				JobRunProcessEventArgs processStartArgs = new JobRunProcessEventArgs(process,System.DateTime.Now);

				processStartArgs.CompletionCode = Constants.EXITCODE_SUCCESS;
				processStartArgs.ErrorCount = 0;
				processStartArgs.WarningCount = 0;

				if (process.Active)
				{
					foundOneActiveProcess = true;

					// Copies each job default into the process defaults unless the process already
					// has one with the same name and program, both compared case-insensitively, so
					// process settings win. Example: job default RetentionFlag=Delete and process
					// default retentionflag=Keep leave Keep. A job default with an empty program
					// name only matches process defaults whose program name is null. The additions
					// change process.DefaultItems itself, so they stay on the JobItem after the
					// run.
					foreach (DefaultItem defaultJobItem in job.DefaultItems)
					{
						if (defaultJobItem.ProgramName == null || defaultJobItem.ProgramName.Length == 0)
						{
							bool foundItem = false;
							
							for (int j=0; j<process.DefaultItems.Count; j++)
							{
								if (process.DefaultItems.Item(j).ProgramName == null && 
									process.DefaultItems.Item(j).Name.ToLower() == defaultJobItem.Name.ToLower())
								{
									foundItem = true;
									break;
								}
							}
							
							if (!foundItem)
							{
								process.DefaultItems.Add(new DefaultItem(null,defaultJobItem.Name,defaultJobItem.Value));
							}
						}
						else
						{
							bool foundItem = false;
							
							for (int j=0; j<process.DefaultItems.Count; j++)
							{
								if (process.DefaultItems.Item(j).ProgramName != null 
									&& process.DefaultItems.Item(j).ProgramName.ToLower() == defaultJobItem.ProgramName.ToLower()
									&& process.DefaultItems.Item(j).Name.ToLower() == defaultJobItem.Name.ToLower())
								{
									foundItem = true;
									break;
								}
							}
							
							if (!foundItem)
							{
								process.DefaultItems.Add(new DefaultItem(defaultJobItem.ProgramName,defaultJobItem.Name,defaultJobItem.Value));
							}
						}
					}

					BRABEVIOTrace.WriteEntry(process.DefaultItems.Count + "  Process Defaults:");
					BRABEVIOTrace.SectionStart("Process Defaults");
					for (int i=0; i<process.DefaultItems.Count; i++)
					{
						BRABEVIOTrace.WriteEntry(process.DefaultItems.Item(i).ProgramName + "." + process.DefaultItems.Item(i).Name + " = " + process.DefaultItems.Item(i).Value);
					}
					BRABEVIOTrace.SectionEnd("Process Defaults");
				
					try
					{
						OnJobProcessStart(processStartArgs);
					
						// Always ends with a backslash; for ProcessFolderPath D:\Work and process
						// Load it is D:\Work\Load\. It serves as the default OutputFolder, the
						// ProcessFolder runner argument and the base for relative external file
						// names.
						string stepFolderName = System.IO.Path.Combine(job.ProcessFolderPath,process.Name) + "\\";

						// Only processes with BuildProcessFolder create the folder; otherwise the
						// path is used without checking that it exists.
						if (process.BuildProcessFolder)
						{
							try
							{
								if (!Directory.Exists(stepFolderName))
								{
									BRABEVIOTrace.WriteEntry("Creating process folder {0}",stepFolderName);
									Directory.CreateDirectory(stepFolderName);
					
									// A failed create here, or an exception caught below, adds one
									// process error and moves on to the next process. The continue
									// still passes through the outer finally, so totals and the
									// process end event are updated, but it does not reach the
									// StopOnProcessFailure check.
									if (!Directory.Exists(stepFolderName))
									{
										BRABEVIOTrace.WriteEntry(TraceLevel.Error,"The process folder could not be created");
										JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Error,"  Process failed; the process folder {0} could not be created.",stepFolderName);
										processStartArgs.ErrorCount += 1;
										continue;
									}
									else
									{
										BRABEVIOTrace.WriteEntry("The process folder was created");
										JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Info,"  The process folder '{0}' was created.",stepFolderName);
									}
								}
								else
								{
									BRABEVIOTrace.WriteEntry("Process folder {0} exists",stepFolderName);
								}
							}
							catch (Exception e)
							{
								BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Process failed; the process folder could not be created");
								JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Error,"  Process failed; the process folder {0} could not be created: {1}",stepFolderName,e.Message);
								processStartArgs.ErrorCount += 1;
								continue;
							}
						}

						// Counts every step in the list, skipped ones included, so it reflects
						// list position; it becomes the Description of steps that have none.
						int stepNumber = 0;

						bool foundOneActiveStep = false;

						foreach (JobStepItem stepItem in process.StepItems)
						{
							stepNumber ++;

							BRABEVIOTrace.WriteEntry("Step number " + stepNumber);

							BRABEVIOTrace.SectionStart("Step Information");
							BRABEVIOTrace.WriteEntry("Name:                     {0}",stepItem.Name);
							BRABEVIOTrace.WriteEntry("Description:              {0}",stepItem.Description);
							BRABEVIOTrace.WriteEntry("Active:                   {0}",stepItem.Active);
							BRABEVIOTrace.WriteEntry("JobLogShowStepOutput:     {0}",stepItem.JobLogShowStepOutput);
							BRABEVIOTrace.WriteEntry("JobLogShowStepParameters: {0}",stepItem.JobLogShowStepParameters);
							BRABEVIOTrace.WriteEntry("ProcessPriorityClass:     {0}",stepItem.ProcessPriorityClass);
							BRABEVIOTrace.WriteEntry("ProgramName:              {0}",stepItem.ProgramName);
							BRABEVIOTrace.WriteEntry("ProgramType:              {0}",stepItem.ProgramType);
							BRABEVIOTrace.WriteEntry("StepType:                 {0}",stepItem.StepType);
							
							BRABEVIOTrace.SectionStart("Step Parameters");
							BRABEVIOTrace.SectionEnd("Step Parameters");
							
							BRABEVIOTrace.SectionEnd("Step Information");

							// Inactive steps are skipped before the filter test, and neither kind
							// of skipped step sets foundOneActiveStep.
							if (!stepItem.Active)
							{
								BRABEVIOTrace.WriteEntry("Step is not active; skipping");
								continue;
							}

							// Same filter rule as for processes: "All" in any casing matches, and
							// null matches nothing.
							if (stepNameFilter == null || 
							    (stepNameFilter.ToLower() != "all" 
								  && stepNameFilter.ToLower() != stepItem.Name.ToLower()))
								{
									BRABEVIOTrace.WriteEntry("Step did not match step filter of " + stepNameFilter);
									continue;
								}

							foundOneActiveStep = true;

							// Priority comes from the first non-null value of step, process and
							// job, else BelowNormal. For example, a null step value and a process
							// value of High give High. The class is only changed when it differs
							// from the current one and is not reset afterwards, so each step's own
							// value decides again.
							string stepPriority = "BelowNormal";

							if (stepItem.ProcessPriorityClass != null)
							{
								stepPriority = stepItem.ProcessPriorityClass;
							}
							else
							{
								if (process.ProcessPriorityClass != null)
								{
									stepPriority = process.ProcessPriorityClass;
								}
								else
								{
									if (job.ProcessPriorityClass != null)
									{
										stepPriority = job.ProcessPriorityClass;
									}
								}
							}

							if (stepPriority != Win32ProcessPriorityClass.GetPriorityClass())
							{
								Win32ProcessPriorityClass.SetPriorityClass(stepPriority);
							}

							BRABEVIOTrace.WriteEntry("Priority class set to " + stepPriority);

							// add process and default job items to step						
					
							foreach (DefaultItem defaultJobItem in process.DefaultItems)
							{
								if (defaultJobItem.ProgramName == null || defaultJobItem.ProgramName.Length == 0)
								{
									if (stepItem.Parameters.GetSingleValue(defaultJobItem.Name) == null)
									{
										if (defaultJobItem.Name.ToLower()=="expandedlogdate")
										{
											stepItem.Parameters.Add(new ParameterItem("LogDate",
												BRABEVIODate.GetDateEndFromKeyword(defaultJobItem.Value).ToString("yyyyMMdd")));
										}
										else
										{
											stepItem.Parameters.Add(new ParameterItem(defaultJobItem.Name,defaultJobItem.Value));
										}
									}
								}
								else
								{
									if (defaultJobItem.ProgramName != null 
										&& defaultJobItem.ProgramName.ToLower() == stepItem.ProgramName.ToLower()
									    && stepItem.Parameters.GetSingleValue(defaultJobItem.Name) == null)
									{
										if (defaultJobItem.Name.ToLower()=="expandedlogdate")
										{
											stepItem.Parameters.Add(new ParameterItem("LogDate",
												BRABEVIODate.GetDateEndFromKeyword(defaultJobItem.Value).ToString("yyyyMMdd")));
										}
										else
										{
											stepItem.Parameters.Add(new ParameterItem(defaultJobItem.Name,defaultJobItem.Value));
										}
									}
								}
							}
					
							// log date handling
							if (stepItem.Parameters.GetSingleValue("LogDate")==null)
							{
								BRABEVIOTrace.WriteEntry("LogDate not set in step");
								if (jobLogDate!=null)
								{
									BRABEVIOTrace.WriteEntry("LogDate for step set to jobLogDate value of '{0}'",jobLogDate);
									stepItem.Parameters.Add(new ParameterItem("LogDate",jobLogDate));
								}
								else
								{
									BRABEVIOTrace.WriteEntry("LogDate for step set PREDAY");
									stepItem.Parameters.Add(new ParameterItem("LogDate","PREDAY"));
								}
							}

							// RetentionFlag defaults to Keep, and OutputFolder below defaults to
							// the process folder, each only when the step sets no value.
							if (stepItem.Parameters.GetSingleValue("RetentionFlag")==null)
							{
								stepItem.Parameters.Add(new ParameterItem("RetentionFlag","Keep"));
							}

							if (stepItem.Parameters.GetSingleValue("OutputFolder")==null)
							{
								stepItem.Parameters.Add(new ParameterItem("OutputFolder",stepFolderName));
							}

							// For console programs, the UseStandardParameters default depends on
							// the step type: true for ConvertToCSR and false for Process; other
							// combinations get none.
							if (stepItem.StepType == JobStepItem.JobStepType.CONVERTTOCSR && stepItem.ProgramType == "console")
							{
								if (stepItem.Parameters.GetSingleValue("UseStandardParameters") == null)
								{
									stepItem.Parameters.Add(new ParameterItem("UseStandardParameters","true"));
								}
							} 
							else if (stepItem.StepType == JobStepItem.JobStepType.PROCESS && stepItem.ProgramType == "console")
							{
								if (stepItem.Parameters.GetSingleValue("UseStandardParameters") == null)
								{
									stepItem.Parameters.Add(new ParameterItem("UseStandardParameters","false"));
								}
							}

							// A LogDate set on this JobRun is added after the defaults and without
							// the presence check used above.
							if (logDate != DateTime.MinValue)
							{
								stepItem.Parameters.Add(new ParameterItem("LogDate",logDate.ToString("yyyyMMdd")));
							}
					
							// build step args						
					
							ParameterItems stepArgs = new ParameterItems();

							// stepArgs holds the runner settings passed to Initialize, separate
							// from the step parameters passed to Execute. The data source entries,
							// including the password and connection string, are present only when
							// a data source was loaded.
							stepArgs.Add(new ParameterItem("ProgramName",stepItem.ProgramName));
							stepArgs.Add(new ParameterItem("DataSourceId",job.DataSourceId));
							
							if (dataSource != null)
							{
								stepArgs.Add(new ParameterItem("DataSourceName",dataSource.DsnName));
								stepArgs.Add(new ParameterItem("DataSourceUID",dataSource.DsnUID));
								stepArgs.Add(new ParameterItem("DataSourcePWD",dataSource.DsnPWD));
								stepArgs.Add(new ParameterItem("DataSourceConnectionString",dataSource.ConnectionString));
							}

							// The macro table is used through the type and rebuilt for each step,
							// so values from the previous step do not carry over; all macros must
							// be added before the expansion loops below.
							MacroExpander.Clear();

							// The install location is stored without a trailing backslash, so
							// C:\App\ and C:\App both give C:\App; ProcessFolder is treated the
							// same way below.
							if (BRABEVIOInfo.Admin.InstallLocation.EndsWith("\\"))
							{
								MacroExpander.AddMacro("BRABEVIOInstallLocation",
									BRABEVIOInfo.Admin.InstallLocation.Substring(
									0,BRABEVIOInfo.Admin.InstallLocation.Length-1));
							}
							else
							{
								MacroExpander.AddMacro("BRABEVIOInstallLocation",
									BRABEVIOInfo.Admin.InstallLocation);
							}
 
							MacroExpander.AddMacro("JobName",job.Name);
							// The LogDate macro is the step's StdParamLogDate expanded with only
							// the macros added so far, so it can refer to BRABEVIOInstallLocation
							// and JobName but not to ProcessFolder, ProcessName or StepName.
							MacroExpander.AddMacro("LogDate",
								MacroExpander.ExpandMacroString(stepItem.Parameters.StdParamLogDate));
							
							if (stepFolderName.EndsWith("\\"))
							{
								MacroExpander.AddMacro("ProcessFolder",
									stepFolderName.Substring(
									0,stepFolderName.Length-1));
							}
							else
							{
								MacroExpander.AddMacro("ProcessFolder",
									stepFolderName);
							}

							MacroExpander.AddMacro("ProcessName",process.Name);
							MacroExpander.AddMacro("StepName",stepItem.Name);
							
							// Every value of every step parameter is expanded in place, so the
							// expanded text stays in the JobItem. The key list is copied to an
							// array first so that values are written without enumerating the live
							// key collection.
							for (int stepArgItem=0; stepArgItem<stepItem.Parameters.Count; stepArgItem++)
							{
								string[] keysCopyTo = new string[stepItem.Parameters.Item(stepArgItem).Keys.Count];
								
								stepItem.Parameters.Item(stepArgItem).Keys.CopyTo(keysCopyTo,0);

								for (int keysCopyToItem=0; keysCopyToItem<keysCopyTo.Length; keysCopyToItem++)
								{
									stepItem.Parameters.Item(stepArgItem)[keysCopyTo[keysCopyToItem]]
										= MacroExpander.ExpandMacroString(stepItem.Parameters.Item(stepArgItem)[keysCopyTo[keysCopyToItem]]);
								}
							}
					
							// Runner arguments are expanded the same way; the log and step type
							// arguments added after this loop are not expanded.
							for (int commonArgItem=0; commonArgItem<stepArgs.Count; commonArgItem++)
							{
								string[] keysCopyTo = new string[stepArgs.Item(commonArgItem).Keys.Count];
								
								stepArgs.Item(commonArgItem).Keys.CopyTo(keysCopyTo,0);

								for (int keysCopyToItem=0; keysCopyToItem<keysCopyTo.Length; keysCopyToItem++)
								{
									stepArgs.Item(commonArgItem)[keysCopyTo[keysCopyToItem]]
										= MacroExpander.ExpandMacroString(stepArgs.Item(commonArgItem)[keysCopyTo[keysCopyToItem]]);
								}
							}

							// configure step instance

							stepArgs.Add(new ParameterItem("joblogShowStepOutput","false"));

							// The step, else the process, else the job decides; NotSet at every level
							// counts as enabled.
							if (stepItem.JobLogShowStepOutput == ExtendedBool.True
								|| (stepItem.JobLogShowStepOutput == ExtendedBool.NotSet
									&& process.JobLogShowStepOutput == ExtendedBool.NotSet
									&& job.JobLogShowStepOutput == ExtendedBool.NotSet))
							{
								// Example: step NotSet, process False and job True match none of
								// the branches, so only the "false" entry remains. An enabled
								// branch adds a "true" entry after the "false" one rather than
								// replacing it.
								BRABEVIOTrace.WriteEntry("joblogShowStepOutput is enabled (step level)");
								stepArgs.Add(new ParameterItem("joblogShowStepOutput","true"));
							}
							else if (process.JobLogShowStepOutput == ExtendedBool.True
								&& stepItem.JobLogShowStepOutput == ExtendedBool.NotSet)
							{
								BRABEVIOTrace.WriteEntry("joblogShowStepOutput is enabled (process level)");
								stepArgs.Add(new ParameterItem("joblogShowStepOutput","true"));
							}
							else if (job.JobLogShowStepOutput == ExtendedBool.True
								&& process.JobLogShowStepOutput == ExtendedBool.NotSet
								&& stepItem.JobLogShowStepOutput == ExtendedBool.NotSet)
							{
								BRABEVIOTrace.WriteEntry("joblogShowStepOutput is enabled (job level)");
								stepArgs.Add(new ParameterItem("joblogShowStepOutput","true"));
							}

							// Same three-level rule as for step output, here deciding whether step
							// parameters are shown in the job log.
							stepArgs.Add(new ParameterItem("joblogShowStepParameters","false"));

							if (stepItem.JobLogShowStepParameters == ExtendedBool.True
								|| (stepItem.JobLogShowStepParameters == ExtendedBool.NotSet
									&& process.JobLogShowStepParameters == ExtendedBool.NotSet
									&& job.JobLogShowStepParameters == ExtendedBool.NotSet))
							{
								BRABEVIOTrace.WriteEntry("joblogShowStepParameters is enabled (step level)");
								stepArgs.Add(new ParameterItem("joblogShowStepParameters","true"));
							}
							else if (process.JobLogShowStepParameters == ExtendedBool.True
								&& stepItem.JobLogShowStepParameters == ExtendedBool.NotSet)
							{
								BRABEVIOTrace.WriteEntry("joblogShowStepParameters is enabled (process level)");
								stepArgs.Add(new ParameterItem("joblogShowStepParameters","true"));
							}
							else if (job.JobLogShowStepParameters == ExtendedBool.True
								&& process.JobLogShowStepParameters == ExtendedBool.NotSet
								&& stepItem.JobLogShowStepParameters == ExtendedBool.NotSet)
							{
								BRABEVIOTrace.WriteEntry("joblogShowStepParameters is enabled (job level)");
								stepArgs.Add(new ParameterItem("joblogShowStepParameters","true"));
							}
					
							// execute step instance

							if (stepItem.StepType == JobStepItem.JobStepType.CONVERTTOCSR)
							{
								BRABEVIOTrace.WriteEntry("StepType is ConvertToCSR");
								stepArgs.Add(new ParameterItem("StepType","ConvertToCSR"));
							}
							else if (stepItem.StepType == JobStepItem.JobStepType.PROCESS)
							{
								// Only Process steps get a ProcessFolder runner argument, and it
								// keeps its trailing backslash, unlike the ProcessFolder macro.
								BRABEVIOTrace.WriteEntry("StepType is Process");
								stepArgs.Add(new ParameterItem("StepType","Process"));
								stepArgs.Add(new ParameterItem("ProcessFolder",stepFolderName));
							}
							else
							{
								BRABEVIOTrace.WriteEntry(TraceLevel.Warning,"StepType is Unknown");
								stepArgs.Add(new ParameterItem("StepType","Unknown"));
							}

							// Example: the third step in the list with no description is named "3"
							// from here on, since the assignment changes the JobStepItem.
							if (stepItem.Description == null)
							{
								stepItem.Description = stepNumber.ToString();
							}

							// The start event sees the step with its finished parameters;
							// CompletionCode is set to success only after the event, and the end
							// event reports the final code.
							JobRunStepEventArgs stepStartArgs = new JobRunStepEventArgs(job,
																					stepItem,
																					System.DateTime.Now);

							OnJobStepStart(stepStartArgs);

							stepStartArgs.CompletionCode = Constants.EXITCODE_SUCCESS;

							try
							{
								if (stepItem.ExternalFiles != null && stepItem.ExternalFiles.Count > 0)
								{
									BRABEVIOTrace.WriteEntry("There are {0} external files to generate",stepItem.ExternalFiles.Count);
								}
								else
								{
									BRABEVIOTrace.WriteEntry("There are no external files to generate");
								}

								// Each external file has its name and contents macro-expanded and
								// stored back. A bare name is placed in the process folder, so
								// run.ini becomes D:\Work\Load\run.ini. Files are written before
								// the runner is looked up and removed in the finally block
								// whatever the outcome.
								if (stepItem.ExternalFiles != null)
								{
									foreach (ExternalFileGenerator ext in stepItem.ExternalFiles)
									{
										ext.Filename =  MacroExpander.ExpandMacroString(ext.Filename);
										ext.FileContents = MacroExpander.ExpandMacroString(ext.FileContents);

										if (Path.GetDirectoryName(ext.Filename) == string.Empty)
										{
											ext.Filename = Path.Combine(stepFolderName,ext.Filename);
										}

										BRABEVIOTrace.WriteEntry("Generating external file {0}",ext.Filename);

										JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Info, "Generating external file '{0}'...", ext.Filename);

										ext.GenerateFile();

										BRABEVIOTrace.WriteEntry("Generating external file {0} completed",ext.Filename);
									}
								}

								// Looks for a cached runner with the same ProgramType and the same
								// ProgramName, using exact case-sensitive comparison; the first
								// match is reused without being created or subscribed again.
								JobStepRunner stepRunnerToUse = null;

								// use assembly that has already been loaded

								BRABEVIOTrace.SectionStart("Assembly Cache Scan");
								BRABEVIOTrace.WriteEntry("There are {0} assemblies in the cache", runStepList.Count);
								for (int assemblyitem=0; assemblyitem<runStepList.Count; assemblyitem++)
								{
									BRABEVIOTrace.WriteEntry("Entry {0} is type {1}",assemblyitem,((RunStepStateEntry)runStepList[assemblyitem]).ProgramType);

									if (((RunStepStateEntry)runStepList[assemblyitem]).ProgramType == stepItem.ProgramType)
									{
										BRABEVIOTrace.WriteEntry("Entry {0} program name is {1}",assemblyitem,((RunStepStateEntry)runStepList[assemblyitem]).ProgramName);
										
										if (((RunStepStateEntry)runStepList[assemblyitem]).ProgramType == "com")
										{
											if (stepItem.ProgramName.IndexOf(".")>=0)
											{
												BRABEVIOTrace.WriteEntry("Found COM, using Library.Class format");
												
												if (((RunStepStateEntry)runStepList[assemblyitem]).ProgramName == stepItem.ProgramName)
												{
													BRABEVIOTrace.WriteEntry("Found COM cache entry");
													
													stepRunnerToUse = ((RunStepStateEntry)runStepList[assemblyitem]).StepRunnerInstance;
													break;
												}
											}
											else
											{
												BRABEVIOTrace.WriteEntry("Found COM, using standard format");
												
												if (((RunStepStateEntry)runStepList[assemblyitem]).ProgramName == stepItem.ProgramName)
												{
													BRABEVIOTrace.WriteEntry("Found COM cache entry");
													
													stepRunnerToUse = ((RunStepStateEntry)runStepList[assemblyitem]).StepRunnerInstance;
													break;
												}
											}
										}
										else
										{
											if (((RunStepStateEntry)runStepList[assemblyitem]).ProgramName == stepItem.ProgramName)
											{
												BRABEVIOTrace.WriteEntry("Found cache entry");
										
												stepRunnerToUse = ((RunStepStateEntry)runStepList[assemblyitem]).StepRunnerInstance;
												break;
											}
										}
									}
								}
								BRABEVIOTrace.SectionEnd("Assembly Cache Scan");
								
								// On a cache miss, the assembly is chosen from the program type. A
								// com program with a dotted Library.Class name uses
								// StepRunCOM.dll, and any other com program uses
								// StepRunCOM<name>.dll, so name Billing gives
								// StepRunCOMBilling.dll. The wsf and console types use
								// StepRunWSF.dll and StepRunConsole.dll, and any other type uses
								// StepRun<name>.dll.
								if (stepRunnerToUse == null)
								{                                
									BRABEVIOTrace.WriteEntry("No cache entry found; dynamically loading assembly");
								
									// create a new cache entry and load the associated DLL
								
									RunStepStateEntry newCacheEntry = new RunStepStateEntry();
									newCacheEntry.ProgramType = stepItem.ProgramType;
									newCacheEntry.ProgramName = stepItem.ProgramName;
									
									if (stepItem.ProgramType == "com")
									{
										// if the user passes the library.class in the program name
										// then use the generic StepRunCOM.dll
										
										if (stepItem.ProgramName.IndexOf(".")>=0)
										{
											newCacheEntry.AssemblyName = "StepRunCOM.dll";
										}
										else
										{
											newCacheEntry.AssemblyName = "StepRunCOM" + stepItem.ProgramName + ".dll";
										}
									}
									else if (stepItem.ProgramType == "wsf")
									{
										newCacheEntry.AssemblyName = "StepRunWSF.dll";
									}
									else if (stepItem.ProgramType == "console")
									{
										newCacheEntry.AssemblyName = "StepRunConsole.dll";
									}
									else
									{
										newCacheEntry.AssemblyName = "StepRun" + stepItem.ProgramName + ".dll";
									}
									
									BRABEVIOTrace.WriteEntry("Assembly name is {0}",newCacheEntry.AssemblyName);
								
									BRABEVIOTrace.WriteEntry("Attempting assembly load from {0}",
										System.IO.Path.Combine(System.IO.Path.Combine(BRABEVIOInfo.Admin.InstallLocation,@"Process Engine\JobLibrary"),newCacheEntry.AssemblyName));

									// The JobLibrary folder under the install location is tried
									// first. If that load throws, Assembly.Load with the bare
									// assembly name is tried, and its failure is rethrown to the
									// step's catch.
									try
									{
										newCacheEntry.AssemblyInstance = Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.Combine(BRABEVIOInfo.Admin.InstallLocation,@"Process Engine\JobLibrary"),newCacheEntry.AssemblyName));
										BRABEVIOTrace.WriteEntry("Assembly loaded");
									}
									catch 
									{
										try
										{
											BRABEVIOTrace.WriteEntry("Attempting assembly load from {0}",newCacheEntry.AssemblyName);

											newCacheEntry.AssemblyInstance = Assembly.Load(newCacheEntry.AssemblyName);
										}
										catch (Exception loadException)
										{
											BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Error loading assembly: {0}",loadException.Message);
											throw loadException;
										}
									}
									
									// Turns a load that returned no assembly into an exception for
									// the step's catch.
									if (newCacheEntry.AssemblyInstance == null)
									{
										BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Assembly not loaded");
										throw new FileNotFoundException("Unable to locate assembly '" + newCacheEntry.AssemblyName + "'");
									}
                                    
									BRABEVIOTrace.WriteEntry("Scanning assembly for type JobStepRunner...");

									// Takes the first type whose direct base class is named
									// JobStepRunner. Only the name is compared, and types deriving
									// from JobStepRunner through another class are not matched.
									Type[] assemblyTypes = newCacheEntry.AssemblyInstance.GetTypes();

									for (int item=0; item<assemblyTypes.Length; item++)
									{
										if (assemblyTypes[item].BaseType != null && assemblyTypes[item].BaseType.Name == "JobStepRunner")
										{
											try
											{
												BRABEVIOTrace.WriteEntry("Found type JobStepRunner...");
												
												newCacheEntry.StepRunnerInstance = (JobStepRunner)Activator.CreateInstance(assemblyTypes[item]);
												
												break;
											}
											catch (Exception creatInstExcep)
											{
												// Activator wraps constructor exceptions, so the
												// inner exception carries the actual cause; other
												// failures, such as a missing parameterless
												// constructor, have none.
												Exception cause = creatInstExcep.InnerException != null ? creatInstExcep.InnerException : creatInstExcep;
												BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Unable to create instance of " + assemblyTypes[item].FullName + ": " + cause.Message);
												
												throw new Exception("Unable to create instance of " + assemblyTypes[item].FullName + ": " + cause.Message);
											}
										}
									}
									
									// A library without a matching type ends the step with an
									// exception.
									if (newCacheEntry.StepRunnerInstance == null)
									{
										BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Unable to create JobStepRunner from assembly '{0}'",newCacheEntry.AssemblyName);
										
										throw new Exception("Unable to create JobStepRunner from assembly '" + newCacheEntry.AssemblyName + "'");
									}

									BRABEVIOTrace.WriteEntry("Configuring step runner instance");

									stepRunnerToUse = newCacheEntry.StepRunnerInstance;
	
									// configure instance to route messages 

									stepRunnerToUse.MessageEvent += new JobStepRunner.MessageHandler(EventHandler_StepMessage);
									
									// store item in the cache

									BRABEVIOTrace.WriteEntry("Adding step runner to assembly cache");
									// The entry is cached only after load, creation and
									// subscription have all succeeded, so a failed attempt is
									// repeated the next time that program is used.
									runStepList.Add(newCacheEntry);
								}
							
								BRABEVIOTrace.WriteEntry("Initializing step runner");
								// Initialize receives the runner settings and Execute the expanded
								// step parameters on every use, cached runners included.
								stepRunnerToUse.Initialize(stepArgs);

								BRABEVIOTrace.WriteEntry("Executing step runner");
								stepStartArgs.CompletionCode = stepRunnerToUse.Execute(stepItem.Parameters);

								BRABEVIOTrace.WriteEntry("Executing step runner complete, return code={0}",stepStartArgs.CompletionCode);

								// A warning code adds a process warning and the next step still
								// runs. A failure code adds a process error and ends this
								// process's steps without an exception, so StopOnProcessFailure
								// does not apply to it. Other codes are not counted.
								if (stepStartArgs.CompletionCode == Constants.EXITCODE_WARNING)
								{
									processStartArgs.WarningCount += 1;
								}

								if (stepStartArgs.CompletionCode == Constants.EXITCODE_FAILURE)
								{
									processStartArgs.ErrorCount += 1;
									break;
								}
							}
							catch (Exception e)
							{
								// Any exception from file generation, loading or the runner counts
								// one process error and marks the step failed. It is rethrown
								// after the finally block has removed files and raised the step
								// end event; the outer catch then decides whether the job stops.
								BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Step failed: {0}",e.Message);
								JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Error,"Step failed: " + e.Message);
								processStartArgs.ErrorCount += 1;
								stepStartArgs.CompletionCode = Constants.EXITCODE_FAILURE;
						
								throw e;
							}
							finally
							{
								// remove any temporary files
								BRABEVIOTrace.WriteEntry("Removing external files...");
								// Removal runs on every outcome and for every listed external
								// file, including any not yet generated when an error occurred.
								if (stepItem.ExternalFiles != null)
								{
									foreach (ExternalFileGenerator ext in stepItem.ExternalFiles)
									{
										ext.RemoveFile();
									}
								}

								stepStartArgs.TimeEnd = System.DateTime.Now;

								OnJobStepEnd(stepStartArgs);
							}
						}

						// A process with no active, matching step is treated as failed by
						// throwing, which reaches the StopOnProcessFailure check but adds no error
						// count.
						if (!foundOneActiveStep)
						{
							JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Error,"No steps were run");
							throw new Exception("No steps were run");
						}
					}
					catch 
					{
						// Any exception from the process body ends here. Only with
						// StopOnProcessFailure does it stop later processes, through
						// continueProcessing, which the loop checks after the filter test.
						if (job.StopOnProcessFailure)
						{
							BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Cancelling job because step failed.");
							continueProcessing = false;
							JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Error,"Cancelling job because step failed.");
						}
					}
					finally
					{
						// Runs for each process that reached this try, including the continue and
						// exception paths, so the job totals and the process end event are updated
						// in each case.
						processStartArgs.TimeEnd = System.DateTime.Now;

						jobStartArgs.WarningCount += processStartArgs.WarningCount;
						jobStartArgs.ErrorCount   += processStartArgs.ErrorCount;

						OnJobProcessEnd(processStartArgs);
					}
				}
				else
				{
					BRABEVIOTrace.WriteEntry("Process {0} is not active",process.Name);
				}
			}

			// Inactive or filtered-out processes do not count; if none was active and matching,
			// the job gets one error.
			if (!foundOneActiveProcess)
			{
				JobLogger.JobLogger.WriteEntry(JobLoggerSupport.MessageType.Error,"No processes were run");
				jobStartArgs.ErrorCount += 1;
			}

			jobStartArgs.TimeEnd = System.DateTime.Now;

			OnJobEnd(jobStartArgs);

			BRABEVIOTrace.SectionEnd("RunJob");
		}
		
		/// <summary>
		/// Cleanup
		/// </summary>
		public void Dispose()
		{
			// Disposes the cached runners, then stops the finalizer from running for this object.
			Dispose(true);
			
			GC.SuppressFinalize(this); 
		}

		/// <summary>
		/// Each cached runner is disposed and its entry's references cleared, but the entries stay
		/// in runStepList; repeated calls do nothing more because of the disposed flag.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposed) 
			{ 
				if (disposing) 
				{
					for (int i=0; i<runStepList.Count; i++)
					{
						((RunStepStateEntry)runStepList[i]).StepRunnerInstance.Dispose();

						((RunStepStateEntry)runStepList[i]).StepRunnerInstance = null;
						((RunStepStateEntry)runStepList[i]).AssemblyInstance = null;
					}
				}

			} 

			disposed = true; 

			BRABEVIOTrace.WriteEntry("JobRun disposed");
		}

		/// <summary>
		/// Attached to each newly created runner; it copies the runner's messages, with their
		/// message type, into the job log.
		/// </summary>
		private void EventHandler_StepMessage(object sender, JobStepMsgEventArgs args)
		{
			JobLogger.JobLogger.WriteEntry(args.MessageType, args.Message);
		}

		private void EventHandler_SmtpMessageCallback(string message)
		{
			// Writes the message to the job log indented by two spaces, like the other detail
			// lines.
			JobLogger.JobLogger.WriteEntry("  " + message);
		}
	}
}
