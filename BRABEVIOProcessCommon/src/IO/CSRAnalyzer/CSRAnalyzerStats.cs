/*
 * Accumulates analysis results: the total record count, the earliest start and latest end seen,
 * and the per-header records collection.
 */
using System;

namespace BRABEVIO.ProcessCommon.IO.CSRAnalyzer
{
	/// <summary>
	/// Summary description for CSRAnalyzerStats.
	/// </summary>
	public class CSRAnalyzerStats
	{
		/// <summary>
		/// MaxValue and MinValue are sentinels that the first record's dates replace; with no
		/// records, start stays after end.
		/// </summary>
		private DateTime							_dateRangeStart = DateTime.MaxValue;
		private DateTime							_dateRangeEnd = DateTime.MinValue;
		private CSRAnalyzerRecordCollection			_records = new CSRAnalyzerRecordCollection();
		private int									_recordCount = 0;

		public DateTime DateRangeStart
		{
			get { return _dateRangeStart; }
			set { _dateRangeStart = value; }
		}

		public DateTime DateRangeEnd
		{
			get { return _dateRangeEnd; }
			set { _dateRangeEnd = value; }
		}

		public int RecordCount
		{
			get { return _recordCount; }
			set { _recordCount = value; }
		}

		public CSRAnalyzerRecordCollection Records
		{
			get { return _records; }
			set { _records = value; }
		}

		/// <summary>
		/// Resets the count and the per-header entries but leaves the date range as it is.
		/// </summary>
		public void Clear()
		{
			_recordCount = 0;
			_records.Clear();
		}
	}
}
