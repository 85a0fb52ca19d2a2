using System;
using System.Collections.Specialized;

namespace BRABEVIO.Process.Interfaces
{
	/// <summary>
	/// Three-state flag with an automatic setting
	/// </summary>
	public enum ExtendedBool
	{
		NotSet = 0,
		True,
		False,
		Auto,
		FALSE = False
	}

	/// <summary>
	/// A job log destination; JobLogger hands every entry to each registered logger.
	/// </summary>
	public interface IJobLogger : IDisposable
	{
		bool Open(string initializeData);
		void Close();
		void SectionStart(string sectionName, NameValueCollection attributeList);
		void SectionEnd(string sectionName);
		void WriteEntry(JobLoggerSupport.MessageType msgType, string format, params object[] args);
	}

	/// <summary>
	/// Message types and texts shared by the job loggers
	/// </summary>
	public sealed class JobLoggerSupport
	{
		public enum MessageType
		{
			Information = 0,
			Normal,
			Progress,
			Warning,
			Error,
			SevereError,
			Info = Information,
			WARNING = Warning,
			ERROR = Error,
			mtError = Error
		}

		private JobLoggerSupport()
		{
		}

		/// <summary>
		/// The header word of a job log line
		/// </summary>
		public static string GetMessageTypeText(MessageType msgType)
		{
			switch (msgType)
			{
				case MessageType.Normal:
					return "NORMAL";
				case MessageType.Progress:
					return "PROGRESS";
				case MessageType.Warning:
					return "WARNING";
				case MessageType.Error:
					return "ERROR";
				case MessageType.SevereError:
					return "SEVERE";
				default:
					return "INFO";
			}
		}

		/// <summary>
		/// e.g. "1 warning and 2 errors"
		/// </summary>
		public static string GenerateWarningsAndErrorsSummary(int warnings, int errors)
		{
			string text = "";
			if (warnings > 0)
				text = warnings + (warnings == 1 ? " warning" : " warnings");
			if (warnings > 0 && errors > 0)
				text += " and ";
			if (errors > 0)
				text += errors + (errors == 1 ? " error" : " errors");
			return text;
		}
	}
}
