/*
 * Holds counts of records read, skipped and written plus an elapsed time, as plain settable values
 * that start at zero.
 */
using System;

namespace BRABEVIO.ProcessCommon.Sort
{
	public class FileSortStats
	{
		 private long m_recordsRead;
		 private long m_recordsSkipped;
		 private long m_recordsWritten;
		 private TimeSpan m_elapsedTime;

		public FileSortStats()
		{
			Clear();
		}
		public TimeSpan ElapsedTime
		{
			get {return m_elapsedTime;}
			set {m_elapsedTime = value;}
		}

		public long RecordsRead
		{
			get {return m_recordsRead;}
			set {m_recordsRead = value;}
		}

		public long RecordsSkipped
		{
			get {return m_recordsSkipped;}
			set {m_recordsSkipped = value;}
		}

		public long RecordsWritten
		{
			get {return m_recordsWritten;}
			set {m_recordsWritten = value;}
		}


		/// <summary>
		/// Sets all four values back to zero, so one instance can be reused; the constructor calls
		/// it too.
		/// </summary>
		public void Clear()
		{
			m_recordsRead = 0;
			m_recordsWritten = 0;
			m_recordsSkipped = 0;
			m_elapsedTime = TimeSpan.Zero;
		}
	}
}
