#region


using System;
using System.Collections;
using System.Collections.Specialized;
using BRABEVIO.Process.Interfaces;
using static BRABEVIO.Process.Interfaces.JobLoggerSupport;

#endregion

namespace BRABEVIO.ProcessCommon.JobLogger
{
	/// <summary>
	/// Distributes log entries to all registered job loggers.
	/// </summary>
	public sealed class JobLogger
	{

		/// <summary>
		/// Static and unsynchronized: all jobs in the process share one list, and adding or
		/// removing while a write is looping throws from the enumerator.
		/// </summary>
		private static ArrayList m_jobLoggers = new ArrayList();

		/// <summary>
		/// Clears the Joblogger array
		/// </summary>
		public static void JobLoggerClear()
		{
			// Every registered logger must implement IDisposable, or the cast throws and the list
			// is left uncleared.
			foreach(IJobLogger logger in m_jobLoggers)
				((IDisposable)logger).Dispose();

			m_jobLoggers.Clear();
		}

		/// <summary>
		/// Adds a Job Logger
		/// </summary>
		public static void JobLoggerAdd(IJobLogger logger)
		{
			m_jobLoggers.Add ( logger) ;
		}

		/// <summary>
		/// Removes a Job Logger
		/// </summary>
		public static void JobLoggerRemove(IJobLogger logger)
		{
			// Removes only the first matching entry, so a logger added twice still receives
			// entries.
			m_jobLoggers.Remove( logger ) ;
		}

		/// <summary>
		/// Ends jobLoggers section
		/// </summary>
		public static void SectionEnd(string sectionName)
		{
			foreach(IJobLogger logger in m_jobLoggers)
				logger.SectionEnd(sectionName);
		}

		/// <summary>
		/// Starts jobLoggers section
		/// </summary>
		public static void SectionStart(string sectionName, NameValueCollection attributeList)
		{
			foreach(IJobLogger logger in m_jobLoggers)
				logger.SectionStart(sectionName, attributeList);
		}

		/// <summary>
		/// Writes entry without message 
		/// </summary>
		public static void WriteEntry()
		{
			// Passes null arguments, so loggers must accept a null argument array.
			WriteEntry( MessageType.Info, "", null);
		}

		/// <summary>
		/// Write entry without arguments. Message is written as info -type message
		/// </summary>
		public static void WriteEntry(string format )
		{
			WriteEntry( MessageType.Info, format, null);
		}

		/// <summary>
		/// Write entry with arguments. Message is written as info -type message
		/// </summary>
		public static void WriteEntry(string format, params object[] arg)
		{
			WriteEntry( MessageType.Info, format, arg);
		}


		/// <summary>
		/// main writing method. Writes entries for each logger
		/// </summary>
		public static void WriteEntry(MessageType msgType, string format, params object[] args)
		{
			// The catch sits outside the loop, so a throwing logger stops delivery to every logger
			// after it for this entry; only the job itself is shielded.
			if(m_jobLoggers != null)
				try
				{
					foreach(IJobLogger logger in m_jobLoggers)
						logger.WriteEntry(msgType, format, args);
				}
				catch
				{
				}
		}
	}
}
