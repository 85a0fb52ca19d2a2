using System;
using System.Collections;

using BRABEVIO.Process;
using BRABEVIO.Process.Interfaces;
using BRABEVIO.ProcessCommon.Global;
using BRABEVIO.ProcessCommon.Win32;


namespace BRABEVIO.Process.JobRunner
{
	/// <summary>
	/// Generic helper class to store job steps information.
	/// Job steps are stored in arrays in the job_process.ini input file.
	///	</summary>
	public class JobStepItem : System.ICloneable
	{
        /// <summary>
        /// The job step can be one to convert CSR objects to XML.
        /// </summary>
        public enum JobStepType
        {
            /// <summary>
            /// The JobStepType has not been determined
            /// </summary>
            UNKNOWN = 0,

            /// <summary>
            /// The job step is a CSR Converter step. This step converts
            /// one CSR object to an output XML file.
            /// </summary>
            CONVERTTOCSR,

            /// <summary>
            /// The job step is a processing step. This step simply runs an
            /// external program and waits for the program to end.
            /// </summary>
            PROCESS
        };

        /// <summary>
        /// Get or set active indicator.
        /// </summary>
        public bool Active
        {
          get { return this.activeValue; }
          set { this.activeValue = value;}
        }

        /// <summary>
        /// Get or set description.
        /// </summary>
        public string Description
        {
          get { return this.descriptionValue; }
          set  { this.descriptionValue = value;}
        }

        /// <summary>
        /// Get or set external file.
        /// </summary>
        public ExternalFileGeneratorCollection ExternalFiles
        {
            get
            {
                return this.externalFiles;
            }
            set
            {
                this.externalFiles = value;
            }
        }

        /// <summary>
        /// Get or set job log show step output parameter.
        /// </summary>
        public ExtendedBool JobLogShowStepOutput
        {
          get { return this.joblogShowStepOutputValue; }
          set { this.joblogShowStepOutputValue = value; }
        }

        /// <summary>
        /// Get or set job log show step parameters parameter.
        /// </summary>
        public ExtendedBool JobLogShowStepParameters
        {
          get { return this.joblogShowStepParametersValue; }
          set { this.joblogShowStepParametersValue = value; }
        }

        /// <summary>
        /// Get or set step name, NOTE that name is
        /// NOT always used to refer to the program being 
        /// executed, that is the responsibility of
        /// ProgramItem object.
        /// </summary>
        public string Name
        {
          get { return this.nameValue; }
          set { this.nameValue = value; } 
        }

        /// <summary>
        /// ParameterItemsCollection object. 
        /// </summary>
        public ParameterItems Parameters
        {
          get { return this.parametersValue; }
          set { this.parametersValue = value;}
        }

        /// <summary>
        /// Get or set the process priority class to run the job step.
        /// </summary>
        public string ProcessPriorityClass
        {
            get
            {
                return this.processPriorityClass;
            }
            set
            {
				//
				// If the process priority class is valid, then set it.
				if ( Win32ProcessPriorityClass.IsValidPriorityClass ( value ) )
                {
					this.processPriorityClass = value;
                }
            }
        }

        /// <summary>
        /// Get or set program name.
        /// </summary>
        public string ProgramName
        {
          get { return this.programNameValue; }
          set { this.programNameValue = value;}
        }

        /// <summary>
        /// Get or set program type.
        /// </summary>
        public string ProgramType
        {
          get { return this.programTypeValue; }
          set { this.programTypeValue = value;}
        }

        /// <summary>
        /// Get or set the job step type for this job step item.
        /// </summary>
        public JobStepType StepType
        {
            get
            {
                return this.stepTypeValue;
            }
            set
            {
                this.stepTypeValue = value;
            }
        }

        /// <summary>
        /// Create and return a copy of this object.
        /// </summary>
		/// <returns>A copy of the current instance.</returns>
		public object Clone()
		{
			// The new item starts with the field defaults. Any property not copied below keeps its
			// default, not this item's value.
			JobStepItem jsi = new JobStepItem();

			jsi.Active = this.Active;
			jsi.Description = this.Description;
			jsi.Name = this.Name;
			// The collection reference is shared, so the copy and the original see the same
			// external file list.
			jsi.ExternalFiles = externalFiles;
			jsi.JobLogShowStepOutput = this.JobLogShowStepOutput;
			jsi.JobLogShowStepParameters = this.JobLogShowStepParameters;
			// The parameter collection is shared, not copied.
			jsi.Parameters = this.Parameters;
			jsi.ProcessPriorityClass = this.ProcessPriorityClass;
			jsi.ProgramName = this.ProgramName;
			jsi.ProgramType = this.ProgramType;
            jsi.StepType = this.StepType;

			return jsi;
		}

        // private members
        private bool activeValue = true;
        /// <summary>
        /// Unlike ProcessItem, the description defaults to null, not an empty string, so callers
        /// should check for null.
        /// </summary>
        private string descriptionValue = null;
        private ExternalFileGeneratorCollection externalFiles = new ExternalFileGeneratorCollection();
        /// <summary>
        /// Step output is hidden from the job log unless this is changed.
        /// </summary>
        private ExtendedBool joblogShowStepOutputValue = ExtendedBool.False;
        private ExtendedBool joblogShowStepParametersValue = ExtendedBool.False;
        /// <summary>
        /// The placeholder name is used until the configuration supplies one.
        /// </summary>
        private string nameValue = "AStep";
        private ParameterItems parametersValue = new ParameterItems();
        //The default value of the process priority class is BelowNormal
        private string processPriorityClass = "BelowNormal";
        /// <summary>
        /// An empty program name stays empty until the configuration sets it. Nothing here checks
        /// it.
        /// </summary>
        private string programNameValue = "";
        /// <summary>
        /// The default program type is used when none is given.
        /// </summary>
        private string programTypeValue = "net";
        /// <summary>
        /// New steps are external-program steps unless they are set otherwise.
        /// </summary>
        private JobStepType stepTypeValue = JobStepType.PROCESS;
    }
	
	/// <summary>
	/// A collection of JobStepItem objects.
	/// </summary>
	/// <remarks>
	/// The collection implements the necessary functions to work in inheritance.
	/// Elements are accessed by their index.
	/// </remarks>
	public class JobStepItemCollection : System.Collections.CollectionBase
	{
        /// <summary>
		/// Accessor for an element through an Index value.
		/// </summary>
		/// <param name="Index">The index of the element to be accessed.</param>
		public JobStepItem Item ( int Index )
		{
              // An index outside 0..Count-1 throws ArgumentOutOfRangeException. The cast throws if
              // a non-JobStepItem was placed in the list through the base IList.
              return (JobStepItem) List[Index];
		}
		/// <summary>
		/// Add a new element to the collection.
		/// </summary>
		/// <param name="cp">The <b>JobStepItem></b> object to be added to the collection.</param>
		public void Add (JobStepItem cp)
		{
             // No null or duplicate check is made, so the same step may appear more than once.
             // Steps keep the order in which they are added.
             List.Add ( cp );
		}
		/// <summary>
		/// Remove the element with the given index.
		/// </summary>
		/// <param name="index">The index of the element to be removed.</param>
		/// <remarks>Will throw an ArgumentOutOfRangeException if the element does not exist.</remarks>
		public void Remove (int index)
		{
              // Removing shifts later steps down by one, so any saved indexes past this point
              // become stale.
              List.RemoveAt ( index );
		}
	}
	
	/// <summary>
	/// ProcessItem class built to store the job
	/// process steps in application memory.
	/// </summary>
	public class ProcessItem
	{
        /// <summary>
        /// Get or set active indicator.
        /// </summary>
        public bool Active
        {
          get { return this.activeValue; }
          set { this.activeValue = value; }
        }

        /// <summary>
        /// Returns true if at least one job step item is active.
        /// </summary>
        public bool AtLeastOneItemActive
        {
            get
            {
                // An inactive process reports false even when its steps are marked active. The
                // process flag overrides the step flags.
                if ( this.activeValue )
                {
                    // test for at least one job step item active
                    foreach ( JobStepItem jsi in this.stepItemsValue )
                    {
                        // The first active step ends the search. An empty step collection falls
                        // through to false.
                        if ( jsi.Active )
                        {
                            return true;
                        }
                    }
                }

                // no active process, cannot have any active job steps
                return false;
            }
        }

        /// <summary>
        /// Get or set a Boolean value indicating whether
        /// a directory should be built for the process.
        /// </summary>
        public bool BuildProcessFolder
        {
          get { return this.buildProcessFolder; }
          set  { this.buildProcessFolder = value; }
        }

        /// <summary>
        /// Get or set description.
        /// </summary>
        public string Description
        {
          get { return this.descriptionValue; } 
          set { this.descriptionValue = value; }
        }

        /// <summary>
        /// Get or set job log show step output parameter.
        /// </summary>
        public ExtendedBool JobLogShowStepOutput
        {
          get { return this.joblogShowStepOutputValue;} 
          set { this.joblogShowStepOutputValue = value;}
        }

        /// <summary>
        /// Get or set job log show step parameters parameter.
        /// </summary>
        public ExtendedBool JobLogShowStepParameters
        {
          get { return this.joblogShowStepParametersValue; }
          set { this.joblogShowStepParametersValue = value; }
        }

        /// <summary>
        /// Gets or sets process name, NOTE that name is
        /// NOT always used to refer to the program being 
        /// executed, that is the responsibility of
        /// ProgramItem object.
        /// </summary>
        public string Name
        {
          get { return this.nameValue; }
          set  { this.nameValue = value;}
        }

        /// <summary>
        /// Get or set DefaultItemCollection object.
        /// </summary>
        public DefaultItemCollection DefaultItems
        {
          get { return this.defaultItemsValue; } 
          set { this.defaultItemsValue = value; }
        }

        /// <summary>
        /// Get or set JobStepItemCollection object.
        /// </summary>
        public JobStepItemCollection StepItems
        {
          get { return this.stepItemsValue;  } 
          set {this.stepItemsValue = value;}
        }

        /// <summary>
        /// Get or set the process priority class to run the process item.
        /// </summary>
        public string ProcessPriorityClass
        {
            get
            {
                return this.processPriorityClass;
            }
            set
            {
				//
				// If the process priority class is valid, then set it.
				if ( Win32ProcessPriorityClass.IsValidPriorityClass ( value ) )
                {
					this.processPriorityClass = value;
                }
            }
        }

        /// <summary>
        /// Create and return a copy of this object.
        /// </summary>
		/// <returns>A copy of the current instance.</returns>
		public object Clone()
		{
			// The new item starts with the field defaults. Any property not copied below keeps its
			// default, not the original's value.
			ProcessItem pi = new ProcessItem();

			pi.Active = this.Active;
			pi.BuildProcessFolder = this.BuildProcessFolder;
			pi.Description = this.Description;
			pi.JobLogShowStepOutput = this.JobLogShowStepOutput;
			pi.JobLogShowStepParameters = this.JobLogShowStepParameters;
			pi.Name = this.Name;
			// The default item and step collections are shared by reference, so adding or removing
			// steps on the copy also changes the original.
			pi.DefaultItems = this.DefaultItems;
			pi.StepItems = this.StepItems;
			// This passes through the validating setter. The value came from a validated field, so
			// it is expected to be accepted.
			pi.ProcessPriorityClass = this.ProcessPriorityClass;

			return pi;
		}

        // private members
        //The default value of activeValue is set to true
        private bool activeValue = true;
        //The default value of buildProcessFolder is set to true
        private bool buildProcessFolder = true;
        private DefaultItemCollection defaultItemsValue = new DefaultItemCollection();
        private string descriptionValue = "";
        private ExtendedBool joblogShowStepOutputValue = ExtendedBool.False;
        private ExtendedBool joblogShowStepParametersValue = ExtendedBool.False;
        /// <summary>
        /// The placeholder name is used until the configuration supplies one.
        /// </summary>
        private string nameValue = "AProcess";
        private JobStepItemCollection stepItemsValue = new JobStepItemCollection();
        private ProcessItemCollection processItemsValue = new ProcessItemCollection();
        //The default value of the process priority class is BelowNormal
        private string processPriorityClass = "BelowNormal";
	}

	/// <summary>
	/// The ProcessItemCollection is a collection of
	/// ProcessItem objects.
	/// </summary>
	/// <remarks>The ProcessItemCollection derives from System.Collections.CollectionBase
	/// which allows it to iterated or otherwise manipulated like a normal collection.
	///	</remarks>
	public class ProcessItemCollection : System.Collections.CollectionBase
	{
        /// <summary>
		/// Accessor for an element through an Index value.
		/// </summary>
		/// <param name="Index">The index of the element to be accessed.</param>
		public ProcessItem Item ( int Index )
		{
              // An index outside 0..Count-1 throws ArgumentOutOfRangeException.
              return (ProcessItem) List[Index];
		}

		/// <summary>
		/// Add a new element to the collection.
		/// </summary>
		/// <param name="cp">The <b>ProcessItem></b> object to be added to the collection.</param>
		public void Add (ProcessItem cp)
		{
             // No null or duplicate check is made. Processes keep the order in which they are
             // added.
             List.Add ( cp );
		}
		/// <summary>
		/// Remove the element with the given index.
		/// </summary>
		/// <param name="index">The index of the element to be removed.</param>
		/// <remarks>Will throw an ArgumentOutOfRangeException if the element does not exist.</remarks>
		public void Remove (int index)
		{
              // Later processes shift down by one index after a removal.
              List.RemoveAt ( index );
		}
	}
}
