/*
 * Runs the jobs in an XML job file from the command line, once for each day of a requested date
 * range, and returns a process exit code. Main reads up to six positional arguments: file, job,
 * process, step and dates. It resolves the job file, then re-parses it on every day's pass and
 * hands each selected active job to a fresh JobRun. JobRun raises start and end events for jobs,
 * processes and steps, and the static handlers below answer them with console and job-log output.
 * Those handlers also accumulate error and warning totals and the exit code in static fields,
 * which Main reads afterwards for the combined summary e-mail.
 */
using System;
using System.Collections;
using System.Collections.Specialized ;
using System.Diagnostics ;
using System.Globalization ;
using System.IO ;
using System.Reflection;
using System.Text;
using BRABEVIO;
using BRABEVIO.Process ;
using BRABEVIO.Process.Interfaces ;
using BRABEVIO.ProcessCommon;
using BRABEVIO.ProcessCommon.Global;
using BRABEVIO.ProcessCommon.Trace;
using BRABEVIO.ProcessCommon.Date;
using JobLogger = BRABEVIO.ProcessCommon.JobLogger;
using BRABEVIO.ProcessCommon.Mail;
using MessageType = BRABEVIO.Process.Interfaces.JobLoggerSupport.MessageType;

namespace BRABEVIO.Process.JobRunner
{
	class JobRunnerMain
	{
        private static int m_exitCode = Constants.EXITCODE_SUCCESS;         // must be ZERO for success
        /// <summary>
        /// Running totals across every job and every date pass; EventHandler_JobEnd adds to them,
        /// and Main uses them for the subject line of the combined e-mail.
        /// </summary>
        private static int m_totalJobErrors = 0;
        private static int m_totalJobWarnings = 0;

        #region Show Usage

        /// <summary>
        /// Displays the command line syntax
        /// </summary>
        private static void ShowUsage()
        {
            // Writes to standard error, not standard output. Each bracketed item is one positional
            // argument in the order Main reads them; args[0] through args[5].
            Console.Error.WriteLine(
                "\nUsage is:\n" +
                "  {0} " +
                "\t[<Job Filename>]" +
                "\n\t\t\t[<Job name>]" +
                "\n\t\t\t[<Process name>]" +
                "\n\t\t\t[<Step name>]" +
                "\n\t\t\t[<Date Literal> | <BRABEVIO Date Keyword>]" +
                "\n\t\t\t[<Date Literal>]" +
                "\n\n" ,
                FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).OriginalFilename ) ;
        }

        #endregion

        #region Main


        /// <summary>
        /// Returns m_exitCode, or the failure code for help, bad arguments, a job file that cannot
        /// be parsed, or no runnable job. Only EventHandler_JobEnd and the RunJob exception path
        /// change m_exitCode, so a run with nothing wrong keeps the success value.
        /// </summary>
        [STAThread]
		public static int Main(string[] args)
		{
			// Defaults apply for any argument not given. An empty string given for job, process or
			// step also keeps "All", so "file.xml" "" "Proc1" filters only by process.
			string paramJobFilename = "BRABEVIOJobs.xml" ;
			string paramJob  = "All" ;
			string paramProcess  = "All" ;
			string paramStep  = "All" ;
			// MinValue acts as the marker for "no date given" and is tested further down; MaxValue
			// is only a placeholder until a date is parsed.
			DateTime paramDateStart = DateTime.MinValue ;
			DateTime paramDateEnd = DateTime.MaxValue ;

			JobItemCollection jobs = null ;

            BRABEVIOTrace.SectionStart( "Main" ) ;

            // get our original filename without the path or extension
            string originalFilename = FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).OriginalFilename ;
            // The check is case-insensitive, so "Runner.EXE" becomes "Runner" for the header and
            // trace.
            if ( originalFilename.ToLower().EndsWith( ".exe" ) )
                originalFilename = originalFilename.Substring( 0 , originalFilename.Length - 4 ) ;

			// show header
			Console.WriteLine( 
				"\n{0} Version {1}\n{2}\n" , 
				originalFilename ,
				FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).FileVersion ,
				FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).LegalCopyright ) ;

            BRABEVIOTrace.WriteEntry( "{0} - {1}" ,  originalFilename , FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).FileVersion ) ;

			// verify command line args passed
			if ( args.Length == 1 ) 
			{
                // Help is recognised only as the sole argument. It still returns the failure code,
                // so scripts never treat a help request as a run.
                if (args[0] == "?" || args[0] == "/?")
                {
                    BRABEVIOTrace.WriteEntry("User queried help.");
                    BRABEVIOTrace.SectionEnd( "Main" ) ;
                    ShowUsage();
                    return Constants.EXITCODE_FAILURE;
                }
				// A single argument that is not a help request is taken as the job file name. All
				// other filters stay "All".
				paramJobFilename = args[0] ;
			}
			else if ( args.Length == 2 ) 
			{
				paramJobFilename = args[0] ;
				if ( args[1].Length > 0 ) paramJob = args[1] ;
			}
            else if ( args.Length == 3 ) 
            {
                paramJobFilename = args[0] ;
                if ( args[1].Length > 0 ) paramJob = args[1] ;
                if ( args[2].Length > 0 ) paramProcess = args[2] ;
            }
            else if ( args.Length == 4 ) 
            {
                paramJobFilename = args[0] ;
                if ( args[1].Length > 0 ) paramJob = args[1] ;
                if ( args[2].Length > 0 ) paramProcess = args[2] ;
                if ( args[3].Length > 0 ) paramStep = args[3] ;
            }
			else if ( args.Length == 5 ) 
			{
				paramJobFilename = args[0] ;
				if ( args[1].Length > 0 ) paramJob = args[1] ;
				if ( args[2].Length > 0 ) paramProcess = args[2] ;
				if ( args[3].Length > 0 ) paramStep	= args[3] ;
				// value is either a byte that tells us that we have to use a BRABEVIO date keyword r yyyyMMdd as the start date								
				if ( BRABEVIODate.IsValidKeyword( args[4] ) )
				{
					// A keyword fills both ends of the range, so a keyword may stand for several
					// days, and the loop below runs once per day in it.
					BRABEVIODate.ParseDate( args[4] , out paramDateStart , out paramDateEnd ) ;
				}
				else
				{
					// parse the date
					try
					{
						// must use invarient culture for compatability with UNIX date string format
						CultureInfo cultureInfo = new CultureInfo( "en-US" ) ;

						// parse date string
						paramDateStart = DateTime.ParseExact( args[4] , "yyyyMMdd" , cultureInfo ) ;
                        // A single literal date makes a one-day range, so the date loop runs
                        // exactly once for that day.
                        paramDateEnd = paramDateStart ;

					}
					catch ( Exception exc )
					{
                        BRABEVIOTrace.WriteEntry( TraceLevel.Error , "Unable to parse the start date: {0}" , exc.Message ) ;
                        BRABEVIOTrace.SectionEnd( "Main" ) ;
						Console.Error.WriteLine( "Unable to parse the start date: {0}" , exc.Message ) ;
                        ShowUsage();
                        return Constants.EXITCODE_FAILURE;
					}
				}
			}
			else if ( args.Length == 6 ) 
			{
				paramJobFilename = args[0] ;
				if ( args[1].Length > 0 ) paramJob = args[1] ;
				if ( args[2].Length > 0 ) paramProcess = args[2] ;
				if ( args[3].Length > 0 ) paramStep = args[3] ;
				// value is either a byte that tells us that we have to use a BRABEVIO date keyword r yyyyMMdd as the start date								
				if ( BRABEVIODate.IsValidKeyword( args[4] ) )
				{
					// With six arguments and a keyword in args[4], the keyword alone sets the
					// range and args[5] is not read.
					BRABEVIODate.ParseDate( args[4] , out paramDateStart , out paramDateEnd ) ;
				}
				else
				{
					// parse the dates
					try
					{
						// must use invarient culture for compatability with unix date string format
						CultureInfo cultureInfo = new CultureInfo( "en-US" ) ;

						// parse date string
						paramDateStart = DateTime.ParseExact( args[4] , "yyyyMMdd" , cultureInfo ) ;
						// If the end date is earlier than the start, no exception is raised. The
						// date loop below then runs zero times, and the run ends with "No jobs
						// were found to run."
						paramDateEnd = DateTime.ParseExact( args[5] , "yyyyMMdd" , cultureInfo ) ;

					}
					catch ( Exception exc )
					{
						BRABEVIOTrace.WriteEntry( TraceLevel.Error , "Unable to parse the date range: {0}" , exc.Message ) ;
                        BRABEVIOTrace.SectionEnd( "Main" ) ;
						Console.Error.WriteLine( "Unable to parse the date range: {0}" , exc.Message ) ;
                        ShowUsage();
                        return Constants.EXITCODE_FAILURE;
					}
				}
			} 
			else if ( args.Length > 6 ) 
			{
				// Seven or more arguments are rejected before any file lookup. Zero arguments
				// falls through every branch and keeps all defaults.
				BRABEVIOTrace.WriteEntry( TraceLevel.Error , "Too many arguments given" ) ;
                BRABEVIOTrace.SectionEnd( "Main" ) ;
				Console.Error.WriteLine( "Error: Too many arguments given." ) ;
                ShowUsage();
				return Constants.EXITCODE_FAILURE;
			} 


			// if job file doesn't exist, look for it in our job directory
			if ( !File.Exists(paramJobFilename) ) 
			{
				// The lookup order is: the name plus ".xml" in the working directory, then the
				// name under the install's JobFiles folder, then that path plus ".xml". The first
				// hit wins. If nothing matches, the name is left as given and the parser is handed
				// it unchanged.
				BRABEVIOTrace.WriteEntry( "File {0} does not exist; searching..." , paramJobFilename ) ;

				// job file directory
				string jobFileDirectory = Path.Combine( BRABEVIOInfo.Admin.InstallLocation , "JobFiles" ) ;

				// append .xml
				BRABEVIOTrace.WriteEntry( "Checking {0}" , paramJobFilename + ".xml" ) ;
				if ( File.Exists( paramJobFilename + ".xml" ) ) 
				{
					BRABEVIOTrace.WriteEntry( "found" ) ;
					paramJobFilename += ".xml" ;
				}
				else 
				{
					BRABEVIOTrace.WriteEntry( "Checking {0}" , Path.Combine( jobFileDirectory , paramJobFilename ) ) ;
					if ( File.Exists( Path.Combine( jobFileDirectory , paramJobFilename ) ) ) 
					{
						BRABEVIOTrace.WriteEntry( "found" ) ;
						paramJobFilename = Path.Combine( jobFileDirectory , paramJobFilename ) ;
					}
					else 
					{
						BRABEVIOTrace.WriteEntry( "Checking {0}" , Path.Combine( jobFileDirectory , paramJobFilename ) + ".xml" ) ;
						if ( File.Exists( Path.Combine( jobFileDirectory , paramJobFilename ) + ".xml" ) ) 
						{
							BRABEVIOTrace.WriteEntry( "found" ) ;
							paramJobFilename = Path.Combine( jobFileDirectory , paramJobFilename ) + ".xml" ;
						}
						else 
						{
							BRABEVIOTrace.WriteEntry( "Job file not found" ) ;
						}
					}
				}
			}

            Console.WriteLine("Job File Name: '{0}'", paramJobFilename) ;

			// show command-line parameters
            BRABEVIOTrace.SectionStart( "Command-Line Parameters" ) ;
			BRABEVIOTrace.WriteEntry( "Job File Name: {0}'" , paramJobFilename ) ;

			// Any casing of "all" is shown as "All", matching the case-insensitive comparisons
			// used when jobs are filtered.
			if ( paramJob.ToLower() == "all" ) 
			{
				Console.WriteLine( "Job Name:      {0}" , "All" ) ;
				BRABEVIOTrace.WriteEntry( "Job Name:      {0}" , "All" ) ;
			}
			else 
			{
				Console.WriteLine( "Job Name:      {0}" , paramJob ) ;
				BRABEVIOTrace.WriteEntry( "Job Name:      {0}" , paramJob ) ;
			}

			if ( paramProcess.ToLower() == "all" ) 
			{
				Console.WriteLine( "Process Name:  {0}" , "All" ) ;
				BRABEVIOTrace.WriteEntry( "Process Name:  {0}" , "All" ) ;
			}
			else 
			{
				Console.WriteLine( "Process Name:  {0}" , paramProcess ) ;
				BRABEVIOTrace.WriteEntry( "Process Name:  {0}" , paramProcess ) ;
			}

            if (paramStep.ToLower() == "all")
            {
                Console.WriteLine( "Step Name:     {0}" , "All" ) ;
                BRABEVIOTrace.WriteEntry( "Step Name:     {0}" , "All" ) ;
            }
            else
            {
                Console.WriteLine( "Step Name:     {0}" , paramStep ) ;
                BRABEVIOTrace.WriteEntry( "Step Name:     {0}" , paramStep ) ;
            }
            
            // Only the MinValue marker selects this message. The date actually run in that case is
            // set below, not by this display.
            if ( paramDateStart == DateTime.MinValue ) 
			{
				Console.WriteLine( "Date Range:    Not specified, using {0} or date in job file" , BRABEVIODate.ConvertDateToShortDisplay( DateTime.Today.AddDays(-1) ) ) ;
				BRABEVIOTrace.WriteEntry( "Date Range:    Not specified, using {0}" , BRABEVIODate.ConvertDateToShortDisplay( DateTime.Today.AddDays(-1) ) ) ;
			} 
			else 
			{
				Console.WriteLine( "Date Range:    {0} through {1}" , BRABEVIODate.ConvertDateToShortDisplay( paramDateStart ) , BRABEVIODate.ConvertDateToShortDisplay( paramDateEnd ) ) ;
				BRABEVIOTrace.WriteEntry( "Date Range:    {0} through {1}" , BRABEVIODate.ConvertDateToShortDisplay( paramDateStart ) , BRABEVIODate.ConvertDateToShortDisplay( paramDateEnd ) ) ;
			}

			Console.WriteLine() ;
            BRABEVIOTrace.SectionEnd( "Command-Line Parameters" ) ;


            // loop round until we reach the end date
            DateTime ThisDateStart         = DateTime.Today;
            // Without a command-line date, start and end are both today, so the loop below makes a
            // single pass. JobRun.LogDate is then not assigned here.
            DateTime ThisDateEnd         = DateTime.Today;
            // Collects the job log file names from every job on every date pass, so that one
            // combined e-mail can attach them all.
            ArrayList jobLogFileArray = new ArrayList();
            // see if we have to assign dates to ThisDateStart / ThisDateEnd from command line
            if( paramDateStart != DateTime.MinValue )
            {
                ThisDateStart = paramDateStart;
				ThisDateEnd = paramDateEnd;
			}

			BRABEVIOTrace.WriteEntry( "Start Date To Run: {0}" , ThisDateStart.ToString("yyyyMMdd") ) ;
			BRABEVIOTrace.WriteEntry( "End   Date To Run: {0}" , ThisDateEnd.ToString("yyyyMMdd") ) ;

			bool jobRan = false ;

			// The range is inclusive. For example, a start date and an end date two days later
			// give three passes, with ThisDateStart advanced by one day at the end of each.
			while ( ThisDateStart.CompareTo( ThisDateEnd ) <= 0 )
			{
				BRABEVIOTrace.WriteEntry( "Current run date: {0}" , ThisDateStart.ToString("yyyyMMdd") ) ;

				// open job file
				try 
				{
                    BRABEVIOTrace.WriteEntry( "Calling job file parser...");
					// The job file is parsed anew on every pass, so each date works on a freshly
					// built collection. A parse failure on any pass ends the whole run with the
					// failure code.
					JobFileParser jobFileParser = new JobFileParser() ;
					jobs = jobFileParser.ParseJobFile( paramJobFilename ) ;
				}
				catch ( Exception exc ) 
				{
                    BRABEVIOTrace.WriteEntry( TraceLevel.Error , "Error parsing job file: {0}" , exc.Message ) ;
                    BRABEVIOTrace.SectionEnd( "Main" ) ;
					Console.Error.WriteLine( "Error parsing job file: {0}" , exc.Message ) ;
					Console.Error.WriteLine( exc.StackTrace ) ;
					return Constants.EXITCODE_FAILURE ;
				}

				// Both a null result and an empty collection end the run immediately with failure.
				if (jobs == null || jobs.Count == 0)
				{
                    BRABEVIOTrace.WriteEntry( TraceLevel.Error , "No jobs were found" );
                    BRABEVIOTrace.SectionEnd( "Main" ) ;
					Console.WriteLine( "No jobs were found.") ;
					return Constants.EXITCODE_FAILURE ;
				}

				// check to see if there is at least one active job, process, and step
				bool atLeastOneItemActive = false ;
				// A pre-check walks job, then process, then step, keeping only active items that
				// match their filter. It stops at the first match. If no active job, process and
				// step combination passes all three filters, nothing is run for any date.
				foreach ( JobItem job in jobs ) 
				{
					if ( job.Active ) 
					{
						if ( paramJob.ToLower() == "all" || job.Name.ToLower() == paramJob.ToLower() ) 
						{
							foreach ( ProcessItem process in job.ProcessItems ) 
							{
								if ( process.Active ) 
								{
									if ( paramProcess.ToLower() == "all" || process.Name.ToLower() == paramProcess.ToLower() ) 
									{
										foreach ( JobStepItem step in process.StepItems ) 
										{
											if ( step.Active ) 
											{
												if ( paramStep.ToLower() == "all" || step.Name.ToLower() == paramStep.ToLower() ) 
												{
													atLeastOneItemActive = true ;
													break ;
												}
											}
										}
										// Propagates the inner break out of the process loop; the
										// check at 358 does the same for the job loop.
										if ( atLeastOneItemActive ) break ;
									}
								}
							}
						}
					}
					if ( atLeastOneItemActive ) break ;
				}

				if ( !atLeastOneItemActive ) 
				{
                    BRABEVIOTrace.WriteEntry( TraceLevel.Error , "There are no jobs that can be run." ) ;
                    BRABEVIOTrace.SectionEnd( "Main" ) ;
					Console.WriteLine( "There are no jobs that can be run." ) ;
					Console.WriteLine( "Verify that there is at least one active job and\n" +
						"at least one active process and step within the job,\n" +
						"and that the filter job='{0}', process='{1}', and step='{2}' is correct." , 
						paramJob , paramProcess , paramStep ) ;
					return Constants.EXITCODE_FAILURE ;
				}

				// allocate the job run object
				JobRun jobRun = new JobRun( paramProcess , paramStep ) ;

				// hook start and end events
				jobRun.JobStartEvent += new JobRun.JobStartEventHandler( EventHandler_JobStart ) ;
				// The JobRun receives only the process and step filters; the job filter is applied
				// in the loop below. All six handlers are static, so their tallies keep
				// accumulating across jobs and across date passes.
				jobRun.JobEndEvent += new JobRun.JobEndEventHandler( EventHandler_JobEnd ) ;
				jobRun.JobProcessStartEvent += new JobRun.JobProcessStartEventHandler( EventHandler_ProcessStart ) ;
				jobRun.JobProcessEndEvent += new JobRun.JobProcessEndEventHandler( EventHandler_ProcessEnd ) ;
				jobRun.JobStepStartEvent += new JobRun.JobStepStartEventHandler( EventHandler_JobStepStart ) ;
				jobRun.JobStepEndEvent += new JobRun.JobStepEndEventHandler( EventHandler_JobStepEnd ) ;

				// loop through each job
				foreach ( JobItem job in jobs ) 
				{
                    // Every job's settings are traced before the Active and name filters are
                    // checked, including jobs that will be skipped.
                    BRABEVIOTrace.SectionStart( "Job Information" ) ;
                    BRABEVIOTrace.WriteEntry( "Name:                          " + job.Name );
					BRABEVIOTrace.WriteEntry( "Description:                   " + job.Description );
					BRABEVIOTrace.WriteEntry( "Active:                        " + job.Active );
					BRABEVIOTrace.WriteEntry( "DataSourceId:                  " + job.DataSourceId );
					BRABEVIOTrace.WriteEntry( "JobLogShowStepOutput:          " + job.JobLogShowStepOutput );
					BRABEVIOTrace.WriteEntry( "JobLogShowStepParameters:      " + job.JobLogShowStepParameters );
					BRABEVIOTrace.WriteEntry( "JobLogWriteToDB:               " + job.JobLogWriteToDB );
					BRABEVIOTrace.WriteEntry( "JobLogWriteToTextFile:         " + job.JobLogWriteToTextFile );
					BRABEVIOTrace.WriteEntry( "JobLogWriteToXMLFile:          " + job.JobLogWriteToXMLFile );
					BRABEVIOTrace.WriteEntry( "ProcessFolderIsUserDefined:    " + job.ProcessFolderIsUserDefined );
					BRABEVIOTrace.WriteEntry( "ProcessFolderPath:             " + job.ProcessFolderPath );
					BRABEVIOTrace.WriteEntry( "ProcessItems Count:            " + job.ProcessItems.Count );
					BRABEVIOTrace.WriteEntry( "ProcessPriorityClass:          " + job.ProcessPriorityClass );
					BRABEVIOTrace.WriteEntry( "SmtpSendJobLog:                " + job.SmtpSendJobLog );
					BRABEVIOTrace.WriteEntry( "SmtpFrom:                      " + job.SmtpFrom );
					BRABEVIOTrace.WriteEntry( "SmtpTo:                        " + job.SmtpTo );
					BRABEVIOTrace.WriteEntry( "SmtpServer:                    " + job.SmtpServer );
					BRABEVIOTrace.WriteEntry( "StepItems Count:               " + job.StepItems.Count );
					BRABEVIOTrace.WriteEntry( "StopOnProcessFailure:          " + job.StopOnProcessFailure );
					BRABEVIOTrace.SectionEnd( "Job Information" ) ;
			
					if ( job.Active ) 
					{
						// The job-name comparison is case-insensitive, and "all" in any casing
						// selects every active job.
						if ( paramJob.ToLower() == "all" || job.Name.ToLower() == paramJob.ToLower() ) 
						{
							// see if the command-line date is set
							if ( paramDateStart != DateTime.MinValue ) 
							{
								// set log date to command-line start date
								jobRun.LogDate = ThisDateStart;
							}

							BRABEVIOTrace.WriteEntry( "Running job {0} - {1}" , job.Name , job.Description ) ;
							Console.Write("Running job " + job.Name ) ;
							if ( job.Description.Length > 0 )
								Console.Write( " ({0})" , job.Description ) ;

							// The log date is shown only when a command-line date was given, since
							// only then was LogDate set from ThisDateStart above.
							if ( paramDateStart != DateTime.MinValue )
							{
                                BRABEVIOTrace.WriteEntry( "paramDateStart={0}" , paramDateStart.ToString("yyyyMMdd")) ;
								Console.Write( " for {0}" , jobRun.LogDate.ToShortDateString() ) ;
							}

							Console.WriteLine( "..." ) ;
							Console.WriteLine() ;

							// This job passed the filters, but it is skipped without setting
							// jobRan when it reports no active items. The continue also bypasses
							// the "not selected" trace.
							if ( !job.AtLeastOneItemActive )
							{
                                BRABEVIOTrace.WriteEntry( TraceLevel.Error , "There are no active steps in this job" ) ;
								Console.WriteLine( "  There are no active steps in this job." ) ;
								continue ;
							}

							// run the job and keep track of the job log files
							IList jobLogFileCollection = null ;
							// Set before RunJob is called, so a job that throws still counts as
							// having run, and the summary e-mail logic below is entered.
							jobRan = true ;

							try
							{
								// check if process folder path has been set
								if (jobs.ProcessFolderPath != null)
								{
									// The collection-level process folder replaces the job's own
									// value only when the job did not define one itself. When the
									// collection has no path, the job keeps whatever it already
									// holds.
									if (!job.ProcessFolderIsUserDefined)
									{
										BRABEVIOTrace.WriteEntry("ProcessFolderPath set to {0}", jobs.ProcessFolderPath);
										job.ProcessFolderPath = jobs.ProcessFolderPath ;
									}
									else
									{
                                        BRABEVIOTrace.WriteEntry("ProcessFolderPath is {0}", job.ProcessFolderPath );
									}
								}
								else
								{
                                    BRABEVIOTrace.WriteEntry("ProcessFolderPath is null");
								}
							    // RunJob raises the start and end events handled below while it
							    // runs. The out collection lists the log files it wrote; it can be
							    // null or empty.
							    jobRun.RunJob( job , out jobLogFileCollection ) ;

                                if ( jobLogFileCollection != null && jobLogFileCollection.Count > 0)
                                {
                                    if (jobLogFileCollection != null && jobLogFileCollection.Count > 0)
                                    {
                                        foreach (string filename in jobLogFileCollection)
                                        {
                                            BRABEVIOTrace.WriteEntry( "Adding job log file {0} to job log list" , filename ) ;
                                        }
                                    }
                                    // Appended, not replaced, so the combined list grows across
                                    // all jobs and all date passes.
                                    jobLogFileArray.AddRange( jobLogFileCollection );
                                }
                                // Skips the "Job not selected to run" trace, which is reached only
                                // by inactive or unmatched jobs.
                                continue ;
                            }
							catch ( Exception exc ) 
							{
                                BRABEVIOTrace.WriteEntry( TraceLevel.Error , exc.Message ) ;
                                BRABEVIOTrace.WriteEntry( TraceLevel.Error , exc.StackTrace ) ;
								Console.WriteLine( exc.Message ) ;
								Console.WriteLine( exc.StackTrace ) ;
								JobLogger.JobLogger.WriteEntry( MessageType.Error , "  " + exc.Message ) ;
								JobLogger.JobLogger.WriteEntry( MessageType.Information , "  " + exc.StackTrace ) ;
								// An exception from a job marks the whole run as failed, and the
								// loop goes on with the remaining jobs. EventHandler_JobEnd cannot
								// clear this, because it only ever raises the code to failure.
								m_exitCode = Constants.EXITCODE_FAILURE ;
								continue ;
							}
						} //  if ( paramJob.ToLower() == "all" || job.Name.ToLower() == paramJob.ToLower() ) 
					} // if ( job.Active ) 
                    BRABEVIOTrace.WriteEntry("Job not selected to run");
                } // foreach ( JobItem job in jobs ) 

				// cleanup jobRun
				BRABEVIOTrace.WriteEntry( "Cleaning up job runner instance..." );
				// Each date pass builds its own JobRun and disposes it here. The event
				// subscriptions therefore do not pile up on a single instance.
				jobRun.Dispose();

				ThisDateStart = ThisDateStart.AddDays( 1 ) ;
			} // while ( ThisDateStart.CompareTo (ThisDateEnd ) <= 0 )

			// Reached when the date range was empty or no selected job had active items; nothing
			// is e-mailed then.
			if (!jobRan)
			{
				JobLogger.JobLogger.WriteEntry( MessageType.Error , "No jobs were found to run." );
				Console.WriteLine("No jobs were found to run.");
			}
			else 
			{
				// jobs here is the collection parsed on the last date pass, so its
				// collection-level SMTP settings govern the combined e-mail. This is separate from
				// the per-job e-mail sent in EventHandler_JobEnd.
				if ( jobs.SmtpSendJobLog == ExtendedBool.True ) 
				{
                    BRABEVIOTrace.SectionStart( "Email Combined Job Log" ) ;

                    try 
					{
						SmtpProcessor mailer = new SmtpProcessor() ;
						string message = null ;
						// The subject uses totals gathered over all jobs and all dates. Any single
						// warning or error anywhere switches it to the summary form.
						if ( m_totalJobWarnings == 0 && m_totalJobErrors == 0 ) 
						{
							message = "BRABEVIO Server job processing on " + Environment.MachineName + " completed successfully";
						} 
						else 
						{
							message = "BRABEVIO Server job processing on " + Environment.MachineName + " completed with " + JobLoggerSupport.GenerateWarningsAndErrorsSummary( m_totalJobWarnings , m_totalJobErrors ) ;
						}

						BRABEVIOTrace.WriteEntry( "SmtpServer: {0}" , jobs.SmtpServer ) ;
						BRABEVIOTrace.WriteEntry( "SmtpFrom:   {0}" , jobs.SmtpFrom ) ;
						BRABEVIOTrace.WriteEntry( "SmtpTo:     {0}" , jobs.SmtpTo ) ;
						BRABEVIOTrace.WriteEntry( "Subject:    {0}" , message ) ;

						// send mail and raise error if failed
						if ( mailer.SendMail( jobs.SmtpServer , jobs.SmtpFrom , jobs.SmtpTo , message , null , jobLogFileArray ) == Constants.EXITCODE_SUCCESS ) 
						{
							BRABEVIOTrace.WriteEntry( "Job log sent" );
							JobLogger.JobLogger.WriteEntry( "Job log sent to '" + jobs.SmtpTo+ "'." ) ;
						}
						else 
						{
                            BRABEVIOTrace.WriteEntry( TraceLevel.Error , "Job log send failed" ) ;
							JobLogger.JobLogger.WriteEntry( MessageType.Error , "Send of job log to '" + jobs.SmtpTo + "' failed." ) ;
						}
					}
					catch ( Exception exc ) 
					{
                        // A mail failure, whether a failed return or an exception, is logged but
                        // never changes m_exitCode.
                        BRABEVIOTrace.WriteEntry( TraceLevel.Error , "Job log send exception: {0}" , exc.Message ) ;
						JobLogger.JobLogger.WriteEntry( "Unable to send job log via SMTP: " + exc.Message ) ;
					}
					finally
					{
						BRABEVIOTrace.SectionEnd( "Email Combined Job Log" ) ;
					}
				} 
				else 
				{
					BRABEVIOTrace.WriteEntry( "Email of job logs is disabled" ) ; 
				}
			}

			// JobLogger cleanup
			JobLogger.JobLogger.JobLoggerClear();

            // JobLoggerClear above and this SectionEnd are reached only on this normal path; each
            // earlier return closes the Main trace section itself.
            BRABEVIOTrace.SectionEnd( "Main" ) ;

			// The value here was set by EventHandler_JobEnd or the RunJob exception handler, or
			// left at its initial success value.
			return m_exitCode ;
		}

		#endregion
		#region Job Event Handlers

		/// <summary>
		/// Runs when JobRun starts a job. It opens a "Job" section in the job log with the job name
		/// as an attribute. EventHandler_JobEnd closes that section, so process and step sections
		/// nest inside it.
		/// </summary>
		private static void EventHandler_JobStart( object sender , JobRunEventArgs args )
		{
			// console message
			Console.WriteLine( "  Process folder is '{0}'" , args.Job.ProcessFolderPath );
			// Lists every log file JobRun opened for this job; these are the same files later
			// attached to the per-job e-mail.
			foreach ( string filename in args.LogFilenames )
				Console.WriteLine( "  Job log is '" + filename + "'" ) ;
			JobLogger.JobLogger.SectionStart( "Job" , new NameValueCollection() { { "name" , args.Job.Name } } ) ;

			// job log message
			JobLogger.JobLogger.WriteEntry() ;
			JobLogger.JobLogger.WriteEntry( "========================================" ) ;
			if ( args.Job.Description.Length > 0 )
				JobLogger.JobLogger.WriteEntry( "Job {0} ({1})" , args.Job.Name , args.Job.Description ) ;
			else
				JobLogger.JobLogger.WriteEntry( "Job {0}" , args.Job.Name ) ;
			JobLogger.JobLogger.WriteEntry( "  started at {0}" , args.TimeStart );
			JobLogger.JobLogger.WriteEntry() ;
		}

		/// <summary>
		/// Updates the static totals and the exit code, closes the "Job" section, and optionally
		/// e-mails this job's own logs. The exit code only rises in severity. For example, a job
		/// with 2 warnings moves success to the warning code; a later job with 1 error moves it to
		/// failure; a further job with warnings leaves it at failure.
		/// </summary>
		private static void EventHandler_JobEnd( object sender , JobRunEventArgs args )
		{
			// keep track of total of errors and warnings
			m_totalJobErrors += args.ErrorCount ;
			m_totalJobWarnings += args.WarningCount ;

			// handle exit code
			if ( args.WarningCount > 0 && m_exitCode != Constants.EXITCODE_FAILURE )
				m_exitCode = Constants.EXITCODE_WARNING ;
			if ( args.ErrorCount > 0 )
				m_exitCode = Constants.EXITCODE_FAILURE ;

			// console message
			if ( args.WarningCount == 0 &&
				args.ErrorCount == 0 )
				Console.Write( "Completed job {0} successfully" , args.Job.Name ) ;
			else
				Console.Write( "Completed job {0} with {1}" , args.Job.Name , JobLoggerSupport.GenerateWarningsAndErrorsSummary( args.WarningCount , args.ErrorCount ) ) ;
			Console.WriteLine() ;
			Console.WriteLine() ;
			Console.WriteLine() ;

			JobLogger.JobLogger.WriteEntry() ;
			// Error outranks warning. A job with 3 warnings and 1 error is logged as an Error
			// entry.
			MessageType msgType = MessageType.Information ;
			if ( args.WarningCount > 0 )
				msgType = MessageType.Warning ;
			if ( args.ErrorCount > 0 )
				msgType = MessageType.Error ;
			if ( args.WarningCount == 0 &&
				args.ErrorCount == 0 )
				JobLogger.JobLogger.WriteEntry( msgType , "Job {0} completed at {1} successfully" , args.Job.Name , args.TimeEnd ) ;
			else
				JobLogger.JobLogger.WriteEntry( msgType , "Job {0} completed at {1} with {2}" , args.Job.Name , args.TimeEnd , JobLoggerSupport.GenerateWarningsAndErrorsSummary( args.WarningCount , args.ErrorCount ) ) ;
			// Written after the completion line and before SectionEnd, so the elapsed time stays
			// inside the "Job" section.
			JobLogger.JobLogger.WriteEntry( "  elapsed job time: {0}" , args.ElapsedTime ) ;
			JobLogger.JobLogger.WriteEntry() ;
			JobLogger.JobLogger.SectionEnd( "Job") ;

			// send email if necessary
			if ( args.Job.SmtpSendJobLog == ExtendedBool.True ) 
			{
				// Per-job mail uses the job's own SMTP settings and attaches only this job's log
				// files. Any exception is logged to the job log and does not stop the run or
				// change the exit code.
				try 
				{
					SmtpProcessor mailer = new SmtpProcessor() ;
					string message = null ;
					if ( args.WarningCount == 0 && args.ErrorCount == 0 ) 
					{
						message = "BRABEVIO Server job " + args.Job.Name + " running on " + Environment.MachineName + " completed successfully";
					} 
					else 
					{
						message = "BRABEVIO Server job " + args.Job.Name + " running on " + Environment.MachineName + " completed with " + JobLoggerSupport.GenerateWarningsAndErrorsSummary( args.WarningCount , args.ErrorCount ) ;
					}

					// send mail and raise error if failed
					if ( mailer.SendMail( args.Job.SmtpServer , args.Job.SmtpFrom , args.Job.SmtpTo , message , null , args.LogFilenames ) == Constants.EXITCODE_SUCCESS ) 
					{
						JobLogger.JobLogger.WriteEntry( "Job log sent to '" + args.Job.SmtpTo+ "'." ) ;
					}
					else 
					{
						JobLogger.JobLogger.WriteEntry( MessageType.Error , "Send of job log to '" + args.Job.SmtpTo + "' failed." ) ;
					}
				}
				catch ( Exception exc ) 
				{
					JobLogger.JobLogger.WriteEntry( "Unable to send job log via SMTP: " + exc.Message ) ;
				}
			}
		}

		/// <summary>
		/// Opens a "Process" section, closed by EventHandler_ProcessEnd, and prints the process
		/// heading to the console.
		/// </summary>
		private static void EventHandler_ProcessStart( object sender , JobRunProcessEventArgs args )
		{
			Console.WriteLine() ;
			Console.Write( "  Process {0} " , args.Process.Name );
			if ( args.Process.Description.Length > 0 )
			{
				// When name length plus description length is over 80, the description moves to
				// its own indented line. For example, a 30-character name with a 60-character
				// description totals 90 and wraps.
				if ( args.Process.Name.Length + args.Process.Description.Length > 80 ) 
				{
					Console.WriteLine() ;
					Console.Write( "    " ) ;
				}
				Console.WriteLine( "({0})" , args.Process.Description ) ;
			}
			else 
			{
				Console.WriteLine() ;
			}
			Console.WriteLine( "    started at {0}" , args.TimeStart ) ;
			Console.WriteLine() ;

			// write descriptions
			JobLogger.JobLogger.SectionStart( "Process" , null ) ;
			JobLogger.JobLogger.WriteEntry() ;
			JobLogger.JobLogger.WriteEntry( "----------------------------------------" ) ;
			if ( args.Process.Description.Length > 0 )
				JobLogger.JobLogger.WriteEntry( "Process {0} ({1})" , args.Process.Name , args.Process.Description ) ;
			else
				JobLogger.JobLogger.WriteEntry( "Process {0}" , args.Process.Name ) ;
			JobLogger.JobLogger.WriteEntry( "  started at {0}", args.TimeStart ) ;
			JobLogger.JobLogger.WriteEntry() ;
		}

		/// <summary>
		/// Chooses the entry type with error outranking warning, prints and logs the completion,
		/// and closes the "Process" section opened in EventHandler_ProcessStart. The counts here do
		/// not change m_exitCode; only job-level counts do.
		/// </summary>
		private static void EventHandler_ProcessEnd( object sender , JobRunProcessEventArgs args )
		{
			MessageType msgType = MessageType.Information ;
			if ( args.WarningCount > 0 )
				msgType = MessageType.Warning ;
			if ( args.ErrorCount > 0 )
				msgType = MessageType.Error ;
			
			if ( args.WarningCount == 0 &&
				args.ErrorCount == 0 )
				Console.WriteLine( "  Process {0} completed at {1} successfully" , args.Process.Name , args.TimeEnd ) ;
			else
				Console.WriteLine( "  Process {0} completed at {1} with {2}" , args.Process.Name , args.TimeEnd , JobLoggerSupport.GenerateWarningsAndErrorsSummary( args.WarningCount , args.ErrorCount ) ) ;
			Console.WriteLine( "    elapsed process time: {0}" , args.ElapsedTime ) ;
			Console.WriteLine() ;

			if ( args.WarningCount == 0 &&
				args.ErrorCount == 0 )
				JobLogger.JobLogger.WriteEntry( msgType , "Process {0} completed at {1} successfully" , args.Process.Name , args.TimeEnd ) ;
			else
				JobLogger.JobLogger.WriteEntry( msgType , "Process {0} completed at {1} with {2}" , args.Process.Name , args.TimeEnd , JobLoggerSupport.GenerateWarningsAndErrorsSummary( args.WarningCount , args.ErrorCount ) ) ;
			JobLogger.JobLogger.WriteEntry( "  elapsed process time: {0}" , args.ElapsedTime );
			JobLogger.JobLogger.WriteEntry() ;
			JobLogger.JobLogger.SectionEnd( "Process" ) ;
		}

		/// <summary>
		/// Opens a "Step" section, closed by EventHandler_JobStepEnd. When the job's
		/// JobLogShowStepParameters is True or Auto, it also writes a nested "Parameters" section.
		/// </summary>
		private static void EventHandler_JobStepStart( object sender , JobRunStepEventArgs args )
		{
			Console.Write( "    Step {0} " , args.Step.Name ) ;
			if (args.Step.Description.Length > 0)
			{
				if ( args.Step.Name.Length + args.Step.Description.Length > 80 ) 
				{
					Console.WriteLine() ;
					Console.Write( "    " ) ;
				}
				Console.WriteLine( "({0})", args.Step.Description );
			}
			else 
			{
				Console.WriteLine() ;
			}
			Console.WriteLine( "      started at {0}", args.TimeStart );

			// write descriptions
			JobLogger.JobLogger.SectionStart( "Step" , null ) ;
			if ( args.Step.Description.Length > 0 )
				JobLogger.JobLogger.WriteEntry( "Step {0} ({1})" , args.Step.Name , args.Step.Description ) ;
			else
				JobLogger.JobLogger.WriteEntry( "Step {0} " , args.Step.Name ) ;
			JobLogger.JobLogger.WriteEntry( "  started at {0}", args.TimeStart );
			JobLogger.JobLogger.WriteEntry() ;

			// write parameters
			if ( args.Job.JobLogShowStepParameters == ExtendedBool.True || args.Job.JobLogShowStepParameters == ExtendedBool.Auto ) 
			{
				JobLogger.JobLogger.SectionStart( "Parameters" , null ) ;
				JobLogger.JobLogger.WriteEntry( "Parameters passed to this step are: ");
				if ( args.Step.Parameters.Count > 0 ) 
				{
					StringBuilder builder = new StringBuilder() ;
					// Each dictionary in Parameters becomes one comma-separated log line, in its
					// enumeration order. Any key containing "password", in any casing, has its
					// value masked. For example, {user=a, DbPassword=b} logs
					// 'user'='a','DbPassword'='**password not displayed**'.
					foreach ( IDictionary dict in args.Step.Parameters ) 
					{
						IDictionaryEnumerator iter = dict.GetEnumerator() ;
						int count = 0 ;
						// Resetting the length reuses one builder, so each dictionary's line
						// starts empty.
						builder.Length = 0 ;
						while ( iter.MoveNext() ) 
						{
							if ( count > 0 )
								builder.Append( "," ) ;
							count++ ;
							if ( iter.Key.ToString().ToLower().IndexOf( "password" ) >= 0 ) 
								builder.Append( "'" + iter.Key.ToString() + "'='**password not displayed**'" ) ;
							else 
								builder.Append( "'" + iter.Key.ToString() + "'='" + iter.Value.ToString() + "'" ) ;
						}
						JobLogger.JobLogger.WriteEntry( builder.ToString() ) ;
					}
				} 
				else 
				{
					JobLogger.JobLogger.WriteEntry("There are no parameters");
				}
				JobLogger.JobLogger.SectionEnd( "Parameters" ) ;
			}
            JobLogger.JobLogger.WriteEntry() ;
        }

		/// <summary>
		/// Maps the step's completion code to an entry type: the success code gives Information,
		/// the failure code gives Error, and any other value gives Warning. It then closes the
		/// "Step" section. The step code itself is only reported here and does not touch
		/// m_exitCode.
		/// </summary>
		private static void EventHandler_JobStepEnd( object sender , JobRunStepEventArgs args )
		{
			MessageType msgType = MessageType.Information ;
			if ( args.CompletionCode != Constants.EXITCODE_SUCCESS && args.CompletionCode != Constants.EXITCODE_FAILURE )
				msgType = MessageType.Warning ;
			if ( args.CompletionCode == Constants.EXITCODE_FAILURE )
				msgType = MessageType.Error ;

			Console.WriteLine( "      completed at {0} with return code {1}" , args.TimeEnd , args.CompletionCode ) ;
			Console.WriteLine( "      elapsed time: {0}" , args.ElapsedTime ) ;
			Console.WriteLine() ;
			// The completion entry is written before SectionEnd, so it lands inside the step's
			// section.
			JobLogger.JobLogger.WriteEntry( msgType , "Step completed at {0} with return code {1}" , args.TimeEnd , args.CompletionCode ) ;
			JobLogger.JobLogger.WriteEntry( "  elapsed step time: {0}" , args.ElapsedTime ) ;
			JobLogger.JobLogger.WriteEntry() ;
			JobLogger.JobLogger.SectionEnd( "Step" );
		}

		#endregion
	}
}
