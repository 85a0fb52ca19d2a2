using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using BRABEVIO.ProcessCommon;
using static BRABEVIO.ProcessCommon.BRABEVIOInfo;
using BRABEVIO.ProcessCommon.Win32;
using BRABEVIO.Process.Interfaces;

namespace BRABEVIO.Process.JobRunner {
	// ***************************************************************
	// JobItem
	// ***************************************************************
	// contains information about a job item
	//		this class is used to store job runner parameters
	// ***************************************************************
	public class JobItem : ICloneable {
		// private variables to hold property values
		private bool activeValue = true;
        private string dataSourceIdValue = null;
		private string descriptionValue = "";
        private bool joblogWriteToDBValue = false;
        private bool joblogWriteToTextFileValue = true;
        private bool joblogWriteToXMLFileValue = false;
        private ExtendedBool joblogShowStepOutputValue = ExtendedBool.FALSE;
        private ExtendedBool joblogShowStepParametersValue = ExtendedBool.FALSE;
        private string nameValue = "AJob";
        private bool processFolderIsUserDefined = false;
		private string processFolderPathValue = null;
        private string processPriorityClassValue = null;
		private DefaultItemCollection defaultItemsValue = new DefaultItemCollection();
		private ProcessItemCollection processItemsValue = new ProcessItemCollection();
		private JobStepItemCollection stepItemsValue = new JobStepItemCollection();
       	private ExtendedBool smtpSendJobLogValue = ExtendedBool.FALSE;
		private string smtpServerValue = null;
		private string smtpFromValue = null;
		private string smtpToValue = null;
        private bool stopOnProcessFailureValue = false;

		#region Constructors
		// ********************************************************
		/// <summary>
		/// Constructor for JobItem class
		/// uses the default values of all properties
		/// </summary>
		// ********************************************************
		public JobItem() {}

		// ********************************************************
		/// <summary>
		/// Constructor for JobItem class
		/// same as JobItem(string, string, bool) with description = name, active default for bool = true
		/// </summary>
		// ********************************************************
		public JobItem(string jobName) : this(jobName, jobName, true) {}

		// ********************************************************
		/// <summary>
		/// Constructor for JobItem class
		/// same as JobItem(string, string, bool) with description, active default for bool = true
		/// </summary>
		// ********************************************************
		public JobItem(string jobName, string description) : this(jobName, description, true) {}

		// ********************************************************
		/// <summary>
		/// Constructor for JobItem class
		/// sets name, description, and active
		/// </summary>
		// ********************************************************
		public JobItem(string jobName, string description, bool active) {
			// Description is set before Name on purpose: the Name setter copies the name into the
			// description only while the description is null or empty, so an empty description
			// ends up equal to the job name.
			this.Description = description;
			this.Name = jobName;
			this.Active = active;
		}
		#endregion Constructors

		#region Properties
		// ********************************************************
		/// <summary>
		/// Indicate if job is active or not (true by default)
		/// </summary>
		// ********************************************************
		public bool Active {
			get { return activeValue; }
			set { activeValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Return true if the job is active and one of this job's
		/// steps are properly setup to execute.
		/// </summary>
		// ********************************************************
		public bool AtLeastOneItemActive {
			// The job's own StepItems are not consulted. Only steps under an active ProcessItem
			// count, and an inactive job always yields false, even when its steps are active.
			get {
				if (this.Active) {
					foreach (ProcessItem pi in this.ProcessItems) {
						if (pi.Active) {
							foreach (JobStepItem jsi in pi.StepItems) {
								if (jsi.Active) return true; // found one!
							}
						}
					}
				}
				return false;
			}
		}
		// ********************************************************
		/// <summary>
		/// Get/Set Job DataSource ID
		/// </summary>
		// ********************************************************
		public string DataSourceId {
			get { return dataSourceIdValue; }
			set { dataSourceIdValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Get/Set Job Description (default is "")
		/// </summary>
		// ********************************************************
		public string Description {
			get { return descriptionValue; }
			set { descriptionValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Get/Set Job Name (default is "AJob")
		/// </summary>
		// ********************************************************
		public string Name {
            get { return nameValue; }
			set {
                // Setting Name never overwrites a description that already has text. For example,
                // a job built with description "Nightly load" keeps it after a later rename.
                nameValue = value;
                if (descriptionValue == null || descriptionValue.Length == 0) {
                    descriptionValue = nameValue;
                }
            }
		}
		#endregion Properties

        #region IndexedProperties
        ///<summary>
        ///Default item collection.
        ///</summary>
		public DefaultItemCollection DefaultItems {
			get { return defaultItemsValue; }
            set { defaultItemsValue = value; }
		}
		/// <summary>
		/// Indicates if process folder was user defined.
		/// </summary>
		public bool ProcessFolderIsUserDefined {
            get { return processFolderIsUserDefined; }
        }
        ///<summary>
        ///Process item collection.
        ///</summary>
		public ProcessItemCollection ProcessItems {
			get { return processItemsValue; }
            set { processItemsValue = value; }
		}
        ///<summary>
        ///Job step item collection.
        ///</summary>
		public JobStepItemCollection StepItems {
			get { return stepItemsValue; }
            set { stepItemsValue = value; }
		}

        #endregion IndexedProperties

        public bool JobLogWriteToDB {
			get { return joblogWriteToDBValue; }
			set { joblogWriteToDBValue = value; }
		}
		public bool JobLogWriteToTextFile {
			get { return joblogWriteToTextFileValue; }
			set { joblogWriteToTextFileValue = value; }
		}
		public bool JobLogWriteToXMLFile {
			get { return joblogWriteToXMLFileValue; }
			set { joblogWriteToXMLFileValue = value; }
		}
		public ExtendedBool JobLogShowStepOutput {
			get { return joblogShowStepOutputValue; }
			set { joblogShowStepOutputValue = value; }
		}
		public ExtendedBool JobLogShowStepParameters {
			get { return joblogShowStepParametersValue; }
			set { joblogShowStepParametersValue = value; }
		}


		// ********************************************************
		/// <summary>
		/// Get/Set process folder path (including 'Processes')
		/// Note: Will read the path from the data source's configuration options if not set.
		/// </summary>
		// ********************************************************
		public string ProcessFolderPath {
			get {
				// The lookup runs only while no path is set. Assigning "" through the setter
				// therefore brings the lookup back on the next read.
				if (processFolderPathValue == null || processFolderPathValue.Length == 0) {
					OleDbConnection cn = null;
					OleDbDataReader rs = null;
					try {
						// The data source is refreshed and checked before connecting. Any failure
						// here or later falls into the empty catch below, so the getter never
						// throws and returns the unchanged null or empty value instead.
						BRABEVIOInfo.DataSource ds = new DataSource(this.dataSourceIdValue);
						ds.RefreshDataSourceInfo();
						ds.CheckIfValid();
						cn = new OleDbConnection(ds.ConnectionString);
						OleDbCommand cmd = cn.CreateCommand();
						// Only the first matching row is used. When no row or a NULL value comes
						// back, nothing is cached, and each later read queries the database again.
						cmd.CommandText = "SELECT PropertyValue FROM BRABEVIOConfigOptions WHERE PropertyName='ProcessDefinitionPath'";
						cn.Open();
						rs = cmd.ExecuteReader();
						if (rs.HasRows) {
							rs.Read();
							if (!rs.IsDBNull(0)) {
								// A path read from the database is cached in the field but leaves
								// ProcessFolderIsUserDefined false. Only the setter marks a path
								// as user defined.
								processFolderPathValue = rs.GetString(0);
								// A trailing backslash is appended so callers can concatenate file
								// names directly. For example, "D:\Defs" becomes "D:\Defs\".
								if (!processFolderPathValue.EndsWith(@"\")) {
									processFolderPathValue = processFolderPathValue + @"\";
								}
							}
						}
					} 
					catch {
						// oh well, don't crap out here ...
					}
					finally {
						// The reader is closed before its connection, and each is closed only if
						// it was actually created and is still open, because the try block can
						// fail at any step before them.
						if (rs != null && !rs.IsClosed) {
							rs.Close();
						}
						if (cn != null && cn.State == ConnectionState.Open) {
							cn.Close();
						}
					}
				}
 				return processFolderPathValue;
			}
			set {
				processFolderPathValue = value;
				// A null or empty value clears the user-defined flag and lets the getter fall back
				// to the data source configuration again.
				processFolderIsUserDefined = (processFolderPathValue != null && processFolderPathValue.Length > 0);
			}
		}
		// ********************************************************
		/// <summary>
		/// Get/Set process priority class (not required) default = null
		/// </summary>
		// ********************************************************
		public string ProcessPriorityClass {
			get { return processPriorityClassValue; }
			set { 
				// A value rejected by IsValidPriorityClass is dropped silently, and the previous
				// priority class stays in effect.
				if (Win32ProcessPriorityClass.IsValidPriorityClass(value)) {
					processPriorityClassValue = value;
				}
			}
		}
		// ********************************************************
		/// <summary>
		/// Smtp From parameter
		/// </summary>
		// ********************************************************
		public string SmtpFrom {
			get { return smtpFromValue; }
			set { smtpFromValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Smtp SendJobLog parameter
		/// </summary>
		// ********************************************************
		public ExtendedBool SmtpSendJobLog {
			get { return smtpSendJobLogValue; }
			set { smtpSendJobLogValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Smtp Server parameter
		/// </summary>
		// ********************************************************
		public string SmtpServer {
			get { return smtpServerValue; }
			set { smtpServerValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Smtp To (recipient) parameter
		/// </summary>
		// ********************************************************
		public string SmtpTo {
			get { return smtpToValue; }
			set { smtpToValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Stop on process failure - check on completion of run or not.
		/// </summary>
		// ********************************************************
		public bool StopOnProcessFailure {
			get { return stopOnProcessFailureValue; }
			set { stopOnProcessFailureValue = value; }
		}

		#region ICloneable Members
		/// <summary>
		/// Creates a shallow copy
		/// </summary>
		/// <returns></returns>
		public object Clone() {
			// The copy is shallow: DefaultItems, ProcessItems and StepItems remain the same
			// collection instances. Adding to or removing from one of them in the clone also
			// changes the original.
			return this.MemberwiseClone();
		}
		#endregion IClonable Members
	}

	// ***************************************************************
	// JobItemCollection
	// ***************************************************************
	// collection of JobItem objects
	// ***************************************************************
	public class JobItemCollection : CollectionBase {
		private string processFolderPathValue = null;
		private ExtendedBool smtpSendJobLogValue = ExtendedBool.FALSE;
		private string smtpServerValue = null;
		private string smtpFromValue = null;
		private string smtpToValue = null;

		#region Public Indexer
		// ********************************************************
		/// <summary>
		/// Indexer for JobItemCollection
		/// </summary>
		/// <param name="Index"></param>
		/// <returns>JobItem</returns>
		// ********************************************************
		public JobItem Item( int Index ) {
			// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the underlying
			// list.
			return ((JobItem)List[Index]);
		}
		#endregion Public Indexer

		#region Public Methods
		// ********************************************************
		/// <summary>
		/// Add a JobItem object
		/// </summary>
		/// <param name="cp"></param>
		// ********************************************************
		public void Add(JobItem cp) {
			// Duplicates and null entries are not filtered, and the same JobItem can be added more
			// than once.
			List.Add(cp);
		}
		// ********************************************************
		/// <summary>
		/// Remove a JobItem object
		/// </summary>
		/// <param name="index">int</param>
		// ********************************************************
		public void Remove(int index) {
			// Later items shift down by one, so indexes taken before the removal no longer point
			// at the same job.
			List.RemoveAt(index);
		}
		#endregion Public Methods

		#region Public Properties
		// ********************************************************
		/// <summary>
		/// Path to Processes folder
		/// </summary>
		// ********************************************************
		public string ProcessFolderPath {
			// This path is stored as given. Unlike JobItem.ProcessFolderPath, it never falls back
			// to the data source configuration and never appends a backslash.
			get { return processFolderPathValue; }
			set { processFolderPathValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Smtp From parameter
		/// </summary>
		// ********************************************************
		public string SmtpFrom {
			get { return smtpFromValue; }
			set { smtpFromValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Smtp SendJobLog parameter
		/// </summary>
		// ********************************************************
		public ExtendedBool SmtpSendJobLog {
			get { return smtpSendJobLogValue; }
			set { smtpSendJobLogValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Smtp Server parameter
		/// </summary>
		// ********************************************************
		public string SmtpServer {
			get { return smtpServerValue; }
			set { smtpServerValue = value; }
		}
		// ********************************************************
		/// <summary>
		/// Smtp To (recipient) parameter
		/// </summary>
		// ********************************************************
		public string SmtpTo {
			get { return smtpToValue; }
			set { smtpToValue = value; }
		}
		#endregion Public Properties
	}
}
