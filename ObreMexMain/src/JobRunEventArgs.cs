/*
 * Carries the details of one job run to event handlers: the job, its start and end times, error
 * and warning counts that can be set after construction, and a list of log file names; the elapsed
 * time is worked out from the two times.
 */
using System;
using System.Collections;

namespace BRABEVIO.Process.JobRunner
{
	#region JobRunEventArgs
	public class JobRunEventArgs : EventArgs
	{
		private JobItem jobValue = null;
		private DateTime timeStartValue = DateTime.MinValue;
		/// <summary>
		/// MaxValue marks an end time that has not been set yet, and ElapsedTime checks for it.
		/// </summary>
		private DateTime timeEndValue = DateTime.MaxValue;
		// have these to track errors thrown when started successfully
		private int errorCountValue = 0;
		private int warningCountValue = 0;
		private IList logFilenamesValue = new ArrayList();

		public JobRunEventArgs()
			: this( null, DateTime.MinValue )
		{
		}
		public JobRunEventArgs( JobItem job, DateTime timeStart )
		{
			jobValue = job;
			timeStartValue = timeStart;
			errorCountValue = 0;
			warningCountValue = 0;
		}

		public TimeSpan ElapsedTime
		{
			get
			{
				// If either time still holds its sentinel, the result is zero. For example, the
				// parameterless constructor leaves the start at MinValue, so the elapsed time
				// stays zero even after TimeEnd is set.
				if( timeStartValue == DateTime.MinValue || timeEndValue == DateTime.MaxValue )
				{
					return TimeSpan.Zero;
				}
				return timeEndValue.Subtract( timeStartValue );
			}
		}

		public int ErrorCount
		{
			get { return errorCountValue; }
			set { errorCountValue = value; }
		}
		public JobItem Job
		{
			get { return jobValue; }
		}
		public IList LogFilenames
		{
			// The getter returns the stored list instance itself, so callers add file names to it
			// directly.
			get { return logFilenamesValue; }
		}
		public DateTime TimeEnd
		{
			get { return timeEndValue; }
			set { timeEndValue = value; }
		}
		public DateTime TimeStart
		{
			get { return timeStartValue; }
		}
		public int WarningCount
		{
			get { return warningCountValue; }
			set { warningCountValue = value; }
		}
	}
	#endregion JobRunEventArgs
}
