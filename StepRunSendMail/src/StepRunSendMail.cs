using System;
using System.Collections;
using BRABEVIO.ProcessCommon.Mail;
using BRABEVIO.Process.Interfaces;

namespace BRABEVIO.Process.StepRunners
{
	public class StepRunSendMail : BRABEVIO.Process.Interfaces.JobStepRunner
	{
		private bool disposed = false;
		/// <summary>
		/// The two leading spaces indent mail-sending messages under the step output.
		/// </summary>
		private void MessageCallback(string message)
		{
			this.OnMessage(new JobStepMsgEventArgs("  " + message));
		}

		public StepRunSendMail()
		{
		}

		#region Step Runner Members

		private bool joblogShowStepOutput = true;
		private bool joblogShowStepParameters = true;
		private string processFolder = null;

		/// <summary>
		/// This member is used to initialize the Step Runner by providing configuration parameters to
		/// the process servicer to pass to the Step Runner.
		/// </summary>
		/// <param name="configurationParameters">
		/// Passed on properties and values
		/// </param>
		public override void Initialize(ParameterItems configurationParameters)
		{
			//Set the ProcessFolder
			processFolder = configurationParameters.GetSingleValue("ProcessFolder");
			// A null folder stays null so Execute can report it; otherwise it always ends in one
			// backslash.
			if(processFolder != null && !processFolder.EndsWith(@"\"))
			{
				processFolder += @"\";
			}

			// Both flags default to true when the setting is absent.
			joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput",true);
			joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters",true);
		}


		/// <summary>
		/// This member is used to execute step related code.
		/// </summary>
		/// <param name="stepParameters">
		/// Step parameters passed to the Step Runner from the Process Servicer.
		/// </param>
		/// <returns>
		/// A numeric exit code representing success (zero) or failure (any non-zero integer)
		/// </returns>
		public override int Execute(BRABEVIO.Process.Interfaces.ParameterItems stepParameters)
		{
			string server = null;
			string from = null;
			string to = null;
			string subject = null;
			string body = null;
			ArrayList attach = new ArrayList();

			int exitValue = BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_SUCCESS;

			// Fails before reading any step setting when Initialize found no ProcessFolder or was
			// never called.
			if(this.processFolder == null)
			{				
				this.OnMessage(new JobStepMsgEventArgs("The ProcessFolder value was not specified."));
				return BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_FAILURE;
			}


			// Missing settings stay null and are passed to SendMail unchecked.
			server = stepParameters.GetSingleValue("SMTPServer",null);
			from = stepParameters.GetSingleValue("FromEmail",null);
			to = stepParameters.GetSingleValue("ToEmail",null);
			subject = stepParameters.GetSingleValue("Subject",null);
			body = stepParameters.GetSingleValue("Body",null);

			// The list holds at most one path, and stays empty when the setting is absent.
			if(stepParameters.Exists("AttachFileLocation"))
			{
				attach.Add(stepParameters.GetSingleValue("AttachFileLocation"));
			}

			// The body is not included in this log.
			if(this.joblogShowStepParameters)
			{
				this.OnMessage(new JobStepMsgEventArgs("SendMail Arguments are:"));
				this.OnMessage(new JobStepMsgEventArgs("  SMTP Server: '" + server + "'"));
				this.OnMessage(new JobStepMsgEventArgs("  From Email:  '" + from + "'"));
				this.OnMessage(new JobStepMsgEventArgs("  To Email:    '" + to + "'"));
				this.OnMessage(new JobStepMsgEventArgs("  Subject:     '" + subject + "'"));
				this.OnMessage(new JobStepMsgEventArgs("  Attachment:  '" + (attach.Count > 0 ? attach[0] : null) + "'"));
				this.OnMessage(new JobStepMsgEventArgs(""));
			}

			// Any exception from building the processor or sending is reported and turned into the
			// failure code, so the job gets an exit code rather than an exception.
			try
			{
				SmtpProcessor sp = new SmtpProcessor(new SmtpProcessor.MessageDelegate(MessageCallback));
				// The exit code from SendMail is returned unchanged.
				exitValue = sp.SendMail(server, from, to, subject, body, attach);
			}
			catch(System.Exception e)
			{
				this.OnMessage(new JobStepMsgEventArgs("SendMail failed: " + e.Message));
				exitValue = BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_FAILURE;
			}

			return exitValue;
		}

		public override void Dispose()
		{
			Dispose(true);

			// Take yourself off of the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}


		private void Dispose(bool disposing) 
		{
			// Check to see if Dispose has already been called.
			if(!this.disposed)
			{
			}
			disposed = true;
		}


		#endregion
	}
}
