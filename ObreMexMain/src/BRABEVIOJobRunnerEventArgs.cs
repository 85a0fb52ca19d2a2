using System;

namespace BRABEVIO.Process.JobRunner
{
	/// <summary>
    /// The event data for the events ProcessStart, ProcessEnd, ProcessError, and ProcessWarning.
	/// </summary>
	public class JobRunProcessEventArgs : System.EventArgs
	{
        /// <summary>
		/// Create an JobRunProcessEventArgs object with a null process object and an unknown start time.
		/// </summary>
		public JobRunProcessEventArgs(): this(null, System.DateTime.MinValue) {}

        /// <summary>
        /// Every new event starts out reporting success. The runner must overwrite this to report a
        /// failure.
        /// </summary>
        private int completionCodeValue = BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_SUCCESS;
        private ProcessItem processValue = null;
        /// <summary>
        /// MinValue marks an unknown start, and ElapsedTime checks for it.
        /// </summary>
        private System.DateTime timeStartValue = System.DateTime.MinValue;
        /// <summary>
        /// MaxValue marks a run that has not ended yet. It stays this way until TimeEnd is set, and
        /// ElapsedTime checks for it.
        /// </summary>
        private System.DateTime timeEndValue = System.DateTime.MaxValue;
        private int errorCount = 0;
        private int warningCount = 0;
        
        /// <summary>
        /// Initializes a new instance of the JobRunProcessEventArgs class. Initial values for
        /// error and warning counts are zero.
        /// </summary>
        /// <param name="process">The process being run</param>
		/// <param name="timeStart">The time the process was started</param>
        public JobRunProcessEventArgs(ProcessItem process, System.DateTime timeStart)
        {
            // The reference is stored as passed. The Process getter hands out clones of it, so
            // callers cannot replace this stored object.
            this.processValue = process;
            this.timeStartValue = timeStart;
            // The field initializers already set the counts to zero. Repeating it here states the
            // documented starting values.
            this.errorCount = 0;
            this.warningCount = 0;
        }

		/// <summary>
        /// The completion code of the process. This value may have several uses.
        /// </summary>
		public int CompletionCode
        {
            get
            {
                return this.completionCodeValue;
            }
            set
            {
                this.completionCodeValue = value;
            }
        }

		/// <summary>
        /// The total elapsed time of the process.
        /// </summary>
		public System.TimeSpan ElapsedTime
		{
			get
			{
                // Either sentinel means the run has not both started and finished, so zero is
                // reported instead of a span measured from or to the extreme DateTime values.
                if ( this.timeStartValue == System.DateTime.MinValue || this.timeEndValue == System.DateTime.MaxValue )
                {
                    return System.TimeSpan.Zero;
                }

                // Example: a start of 10:00:00 and an end of 10:02:30 give 00:02:30. An end
                // earlier than the start gives a negative span.
                return this.timeEndValue.Subtract ( this.timeStartValue );
			}
		}

		/// <summary>
        /// The number of errors encountered by the process.
        /// </summary>
		public int ErrorCount
        {
            get
            {
                return this.errorCount;
            }
            set
            {
                this.errorCount = value;
            }
        }

		/// <summary>
        /// The process being run
        /// </summary>
		public ProcessItem Process
        {
            get
            {
                // Each read returns a new ProcessItem, or null when none was given. Changes made
                // through this property's result never reach the stored process.
                return this.processValue == null ? null : (ProcessItem) this.processValue.Clone();
            }
        }

		/// <summary>
        /// The time the process finished. This value may
        /// not be set until the end of the process. The default
        /// value is System.DateTime.MaxValue to prevent errors
        /// in calculating the ElapsedTime.
        /// </summary>
		public System.DateTime TimeEnd
        {
            get
            {
                return this.timeEndValue;
            }
            set
            {
                // No check is made against TimeStart. Setting this is what lets ElapsedTime return
                // a non-zero value.
                this.timeEndValue = value;
            }
        }

		/// <summary>
        /// The time the process was started. This value
        /// must be provided in the constructor because
        /// it assumed to be unchanging. The default value
        /// is System.DateTime.MinValue to prevent errors
        /// in calculating the ElapsedTime.
        /// </summary>
		public System.DateTime TimeStart
        {
            get
            {
                return this.timeStartValue;
            }
        }

		/// <summary>
        /// The number of warnings encountered by the process
        /// </summary>
		public int WarningCount
        {
            get
            {
                return this.warningCount;
            }
            set
            {
                this.warningCount = value;
            }
        }
    }

	/// <summary>
    /// The event data for the events JobStepStart, JobStepEnd, JobStepError, and JobStepWarning.
	/// </summary>
	public class JobRunStepEventArgs : System.EventArgs
	{
        /// <summary>
		/// Create an JobRunStepEventArgs object with a null process and step objects and an unknown start time.
		/// </summary>
		public JobRunStepEventArgs(): this(null, null, System.DateTime.MinValue) {}

        /// <summary>
        /// Every new event starts out reporting success, the same as JobRunProcessEventArgs.
        /// </summary>
        private int completionCodeValue = BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_SUCCESS;
        private JobItem jobItemValue = null;
        private JobStepItem jobStepValue = null;
        /// <summary>
        /// MinValue and MaxValue act as the unset markers that ElapsedTime tests for.
        /// </summary>
        private System.DateTime timeStartValue = System.DateTime.MinValue;
        private System.DateTime timeEndValue = System.DateTime.MaxValue;

        /// <summary>
        /// Initializes a new instance of the JobRunStepEventArgs class.
        /// </summary>
        /// <param name="jobItem">Job that owns the job step</param>
        /// <param name="jobStep">Job step that executed</param>
        /// <param name="timeStart">The time the job step was started</param>
        public JobRunStepEventArgs(JobItem jobItem, JobStepItem jobStep, System.DateTime timeStart)
        {


            // Unlike Step, Job returns this same reference, so the caller shares the stored job.
            this.jobItemValue = jobItem; 
            this.jobStepValue = jobStep;
            this.timeStartValue = timeStart;
        }

		/// <summary>
        /// The completion code of the process. This value may have several uses.
        /// </summary>
		public int CompletionCode
        {
            get
            {
                return this.completionCodeValue;
            }
            set
            {
                this.completionCodeValue = value;
            }
        }

		/// <summary>
        /// The total elapsed time of the process.
        /// </summary>
		public System.TimeSpan ElapsedTime
		{
			get
			{
                // Same rule as the process event: zero until both a real start and a real end are
                // known.
                if ( this.timeStartValue == System.DateTime.MinValue || this.timeEndValue == System.DateTime.MaxValue )
                {
                    return System.TimeSpan.Zero;
                }

                // Example: a start of 08:15:00 and an end of 08:15:42 give 00:00:42.
                return this.timeEndValue.Subtract ( this.timeStartValue );
			}
		}

		/// <summary>
        /// The job that was run
        /// </summary>
		public JobItem Job
        {
            get
            {
                return this.jobItemValue;
            }
        }

		/// <summary>
        /// The step that is being run
        /// </summary>
		public JobStepItem Step
        {
            get
            {
                // Each read returns a new JobStepItem built by JobStepItem.Clone, or null when none
                // was given.
                return this.jobStepValue == null ? null : (JobStepItem) this.jobStepValue.Clone();
            }
        }

		/// <summary>
        /// The time the process finished. This value may
        /// not be set until the end of the process. The default
        /// value is System.DateTime.MaxValue to prevent errors
        /// in calculating the ElapsedTime.
        /// </summary>
		public System.DateTime TimeEnd
        {
            get
            {
                return this.timeEndValue;
            }
            set
            {
                this.timeEndValue = value;
            }
        }

		/// <summary>
        /// The time the process was started. This value
        /// must be provided in the constructor because
        /// it assumed to be unchanging. The default value
        /// is System.DateTime.MinValue to prevent errors
        /// in calculating the ElapsedTime.
        /// </summary>
		public System.DateTime TimeStart
        {
            get
            {
                return this.timeStartValue;
            }
        }

    }
}
