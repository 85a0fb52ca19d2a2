using System;

namespace BRABEVIO.Process.Interfaces
{
	/// <summary>
	/// Base class of every step runner plug-in. JobRun creates the one subclass found in a
	/// StepRun*.dll, subscribes to MessageEvent, then calls Initialize with the framework
	/// arguments and Execute with the step parameters.
	/// </summary>
	public abstract class JobStepRunner : IDisposable
	{
		public delegate void MessageHandler(object sender, JobStepMsgEventArgs e);

		/// <summary>Raised for each message the runner writes to the job log</summary>
		public event MessageHandler MessageEvent;

		/// <summary>Takes the framework arguments (process folder, data source, job log flags)</summary>
		public abstract void Initialize(ParameterItems configurationParameters);

		/// <summary>Runs the step and returns its exit code</summary>
		public abstract int Execute(ParameterItems stepParameters);

		public abstract void Dispose();

		protected virtual void OnMessage(JobStepMsgEventArgs e)
		{
			if (MessageEvent != null)
			{
				MessageEvent(this, e);
			}
		}
	}

	/// <summary>
	/// One message from a step runner
	/// </summary>
	public class JobStepMsgEventArgs : EventArgs
	{
		private string message;
		private JobLoggerSupport.MessageType messageType;

		public JobStepMsgEventArgs(string message) : this(message, JobLoggerSupport.MessageType.Information)
		{
		}

		public JobStepMsgEventArgs(string message, JobLoggerSupport.MessageType messageType)
		{
			this.message = message;
			this.messageType = messageType;
		}

		public string Message
		{
			get { return message; }
		}

		public JobLoggerSupport.MessageType MessageType
		{
			get { return messageType; }
		}
	}
}
