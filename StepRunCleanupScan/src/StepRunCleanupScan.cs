using System;
using BRABEVIO.Process.Interfaces;
using static BRABEVIO.Process.Interfaces.JobLoggerSupport;
using BRABEVIO.ProcessCommon.Date;
using BRABEVIO.ProcessCommon.Global;

namespace BRABEVIO.Process.StepRunners
{
	/// <summary>
	/// This class executes a step of a process for scanning for cleanup or consolidating files
	/// </summary>
	public class StepRunCleanupScan : JobStepRunner
	{
		bool disposed = false;
		bool joblogShowStepOutput = true;
		bool joblogShowStepParameters = true;

		// This is the value of the ProcessFolder attribute in the Job Step
		string processFolder = null;

		public StepRunCleanupScan()
		{
		}

		private void MessageCallback(MessageType messageType, string message)
		{
			// The two leading spaces indent processor lines under the step's own messages.
			this.OnMessage(new JobStepMsgEventArgs("  " + message, messageType));
		}

		private void MessageCallback(string message)
		{
			this.OnMessage(new JobStepMsgEventArgs("  " + message, MessageType.Normal));
		}

		public override void Initialize(BRABEVIO.Process.Interfaces.ParameterItems configurationParameters)
		{
			this.processFolder = configurationParameters.GetSingleValue("ProcessFolder");
			// The trailing backslash is added only to the configured folder; the Folder step
			// parameter replaces it as given, and later paths are joined with Path.Combine.
			if ((this.processFolder != null) && (!this.processFolder.EndsWith("\\")))
			{
				this.processFolder += "\\";
			}

			// See if we are logging
			joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
			joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);
		}

		/// <summary>
		/// This function executes the instructions in the step parameters, and provides any feedback it needs to
		/// using JobStepMessage event.
		/// </summary>
		/// <param name="stepParameters"></param>
		/// <returns></returns>
		public override int Execute(BRABEVIO.Process.Interfaces.ParameterItems stepParameters)
		{
			bool cleanSubFolders = false;
			DateTime retainDate = DateTime.Now.Subtract(new TimeSpan(45, 0, 0, 0));	// default to 45 days

			// Make sure the process folder was configured
			if (this.processFolder == null)
			{
				this.OnMessage(new JobStepMsgEventArgs("The ProcessFolder value was not specified."));
				return Constants.EXITCODE_FAILURE;
			}

			// ** First, validate arguments
			try
			{
				// Date to retain; One of these must be specified
				if (stepParameters.Exists("DaysToRetainFiles"))
				{
					// DaysToRetainFiles wins when both parameters are given. Zero sets the retain
					// date to the current time, so a file dated any earlier day is at least one
					// whole day older and is removed.
					int cleanDays = 0;
					try
					{
						cleanDays = int.Parse(stepParameters.GetSingleValue("DaysToRetainFiles"));
						if (cleanDays < 0)
						{
							// A negative count falls into the catch below and gets the same
							// invalid-value message as text that does not parse.
							throw new ArgumentOutOfRangeException();
						}
						else
						{
							retainDate = DateTime.Now.Subtract(new TimeSpan(cleanDays, 0, 0, 0));
						}
					}
					catch
					{
						throw new Exception("The value '" + stepParameters.GetSingleValue("DaysToRetainFiles") + "' for DaysToRetainFiles parameter is invalid.");
					}
				}
				else if (stepParameters.Exists("DateToRetainFiles"))
				{
					try
					{
						DateTime logStartDate;
						DateTime logEndDate;
						// Only the start of the parsed range becomes the retain date.
						BRABEVIODate.ParseDate(stepParameters.GetSingleValue("DateToRetainFiles"), out logStartDate, out logEndDate);
						retainDate = logStartDate;
					}
					catch
					{
						throw new Exception("The value '" + stepParameters.GetSingleValue("DateToRetainFiles") + "' for DateToRetainFiles parameter is invalid.");
					}
				}
				else
				{
					throw new ArgumentException("DaysToRetainFiles or DateToRetainFiles was not specified.");
				}
			}
			catch(Exception exc)
			{
				this.OnMessage(new JobStepMsgEventArgs("Unable to determine the date to retain: " + exc.Message));
				return Constants.EXITCODE_FAILURE;
			}
			
			string process_folder = this.processFolder;

			// see if the user specified an override folder
			if (stepParameters.Exists("Folder"))
			{
				process_folder = stepParameters.GetSingleValue("Folder");
			}

			// Clean sub folders
			cleanSubFolders = stepParameters.GetSingleValueBoolean("CleanSubfolders", false);


			// ** Arguments have been validated; Display clean-up parameters if indicated

			if (joblogShowStepParameters)
			{
				this.OnMessage(new JobStepMsgEventArgs("Cleanup arguments:"));
				this.OnMessage(new JobStepMsgEventArgs("  Folder:           " + process_folder));
				this.OnMessage(new JobStepMsgEventArgs("  Clean Subfolders: " + cleanSubFolders.ToString()));
				this.OnMessage(new JobStepMsgEventArgs("  Retain File Date: " + retainDate.ToString("yyyyMMdd")));
				this.OnMessage(new JobStepMsgEventArgs(""));
			}


			// ** Arguments have been parsed and processed, call appropriate method

			try
			{
				ScanProcessor cleanupProcessor = new ScanProcessor(process_folder, new ScanProcessor.MessageDelegate(MessageCallback));
				// This step only runs Cleanup, and its exit code is returned unchanged.
				return cleanupProcessor.Cleanup(retainDate, cleanSubFolders);
			}
			catch (Exception exc)
			{
				throw exc;
			}

		}

		#region IDisposable Implementation

		public override void Dispose()
		{
			// Cleanup
			Dispose(true);
			GC.SuppressFinalize(this); 
		}

		private void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if(!this.disposed)
			{
				// If this is a call to Dispose,
				// dispose all managed resources.
				if(disposing)
				{

					this.disposed = true;
				}
			}
		}

		#endregion IDisposable Implementation

	}
}
