/*
 * Loads bill summary, bill detail and ident text files from a process folder into a database
 * through a COM loader object. Initialize reads the folder and logging flags, opens an ADO
 * connection and creates a settings object. Execute then builds an ordered list of load items from
 * one of three sources: dated file names, the step's parameter items, or fixed default names. It
 * opens a load group and loads each file in turn, stopping at the first failed load. The loader's
 * duplicate-data events are answered from flags that Execute sets, and Execute's finally block
 * releases every COM object, including the connection Initialize opened.
 */
using System;
using System.Collections;

using ADODB;

using InteropBRABEVIOAdminLib;

using BRABEVIO.Process.Interfaces;
using BRABEVIO.ProcessCommon.Date;
using BRABEVIO.ProcessCommon.Global;
using BRABEVIO.ProcessCommon.Reflection;

namespace BRABEVIO.Process.StepRunners
{
	/// <summary>
	/// Initialize must succeed before Execute; the fields below carry state between those two calls
	/// and into the loader's event handlers.
	/// </summary>
	public class StepRunComDBLoad : JobStepRunner
	{
		#region ' Private Variables '

		/// <summary>
		/// Lets Dispose(bool) release the COM objects only on its first call.
		/// </summary>
		private bool disposed = false;
		private bool initialized = false;
		/// <summary>
		/// Null until Initialize reads it, and then always ends in a backslash.
		/// </summary>
		private string processFolder = null;
		/// <summary>
		/// The three COM objects this step owns; ReleaseCOMInstances closes and releases them.
		/// </summary>
		private ADODB.Connection instanceADOConnection = null;
		private CConfigSettings instanceConfigSettings = null;
		private CBrabevioCBSLoad instanceCBSLoad = null;

		/// <summary>
		/// Both flags default to true and are overwritten by Initialize.
		/// </summary>
		private bool joblogShowStepParameters = true;
		private bool joblogShowStepOutput = true;
		
		/// <summary>
		/// Read by the duplicate-data handlers and set by Execute before the loader is created, so
		/// each run's handlers see that run's values.
		/// </summary>
		private bool allowDuplicateDetail = false;
		private bool allowDuplicateSummary = false;
		
		#endregion

		#region ' DBLoad Event Handlers '
		
		/// <summary>
		/// The dates and source system are ignored; CancelFlag is simply the inverse of
		/// allowDuplicateSummary.
		/// </summary>
		private void instanceCBSLoad_SummaryDuplicateData(System.DateTime StartDate, System.DateTime EndDate, string SourceSystem, ref bool CancelFlag)
		{
			if (allowDuplicateSummary)
				CancelFlag = false;
			else
				CancelFlag = true;
		}

		/// <summary>
		/// Same rule as the summary handler, driven by allowDuplicateDetail; the account code is
		/// not used.
		/// </summary>
		private void instanceCBSLoad_DetailDuplicateData(System.DateTime StartDate, System.DateTime EndDate, string AccountCode, ref bool CancelFlag)
		{
			if (allowDuplicateDetail)
				CancelFlag = false;
			else
				CancelFlag = true;
		}
		
		#endregion
		
		#region ' Support Functions '

		/// <summary>
		/// Each field is null-checked and reset to null after release, so a second call does
		/// nothing. The connection is closed only if it is not already closed.
		/// </summary>
		private void ReleaseCOMInstances()
		{
			if (instanceADOConnection != null)
			{
				if (instanceADOConnection.State != (int)ObjectStateEnum.adStateClosed)
				{
					instanceADOConnection.Close();
				}
				
				ReflectionSupport.ReleaseCOMObject(instanceADOConnection);
				instanceADOConnection = null;
			}

			if (instanceConfigSettings != null)
			{
				ReflectionSupport.ReleaseCOMObject(instanceConfigSettings);
				instanceConfigSettings = null;
			}

			if (instanceCBSLoad != null)
			{
				ReflectionSupport.ReleaseCOMObject(instanceCBSLoad);
				instanceCBSLoad = null;
			}
		}
		
		#endregion
		
		#region ' Public Functions '

		/// <summary>
		/// Reads the framework arguments, opens the connection on the job's data source and
		/// creates the settings object.
		/// </summary>
		/// <param name="configurationParameters"></param>
		public override void Initialize(ParameterItems configurationParameters)
		{
			// Reset first, so a failed Initialize leaves Execute refusing to run.
			initialized = false;

			// Execute joins processFolder and the load file name by concatenation, so the folder
			// must end with a backslash.
			processFolder = configurationParameters.GetSingleValue("ProcessFolder");
			// With no folder, the method returns before opening the connection, and initialized
			// stays false.
			if (processFolder == null)
			{
				OnMessage(new JobStepMsgEventArgs("The ProcessFolder value was not specified.", JobLoggerSupport.MessageType.mtError));
				return;
			}
			if (!processFolder.EndsWith(@"\"))
			{
				processFolder += @"\";
			}

			// Both flags fall back to true when the configuration omits them.
			joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
			joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);

			instanceADOConnection = new ADODB.Connection();
			instanceADOConnection.Open(configurationParameters.GetSingleValue("DataSourceConnectionString"), "", "", -1);
			// Nothing else in this class reads the settings object; it is only released with the
			// others.
			instanceConfigSettings = new CConfigSettings();

			initialized = true;
		}

		/// <summary>
		/// Executes the step.
		/// </summary>
		/// <param name="stepParameters"></param>
		/// <returns>Returns the exit code to use when the step finishes.</returns>

		public override int Execute(ParameterItems stepParameters)
		{
			// Holds DBLoadItem entries in the order they will be loaded and logged.
			ArrayList dbLoadItems = new ArrayList();
			
			string dateYYYYMMDD = BRABEVIODate.ConvertDateToYYYYMMDD(BRABEVIODate.GetDateEndFromKeyword(@"PREDAY"));
        
			DateTime dtStart = System.DateTime.MinValue;
			DateTime dtEnd = System.DateTime.MinValue;

			// Stays at failure unless every attempted load succeeds with no exception.
			int exitCode = Constants.EXITCODE_FAILURE;		// return EXITCODE_FAILURE by default
			bool allLoadsSuccessful = true;				// Watch for failed loads
			bool dbLoadUseBulkLoad;
			
			#region ' Check if step is initialized '

			if (!initialized)
			{
				OnMessage(new JobStepMsgEventArgs("Initialize has not been called.", JobLoggerSupport.MessageType.mtError));
				return Constants.EXITCODE_FAILURE;
			}
			
			#endregion

			#region ' Get stepParameters '

			// Only the end of the parsed log-date range is used, formatted as yyyyMMdd to build
			// dated file names such as BillSummary_yyyyMMdd.txt.
			BRABEVIODate.ParseDate(stepParameters.StdParamLogDate, out dtStart, out dtEnd);
			dateYYYYMMDD = BRABEVIODate.ConvertDateToYYYYMMDD(dtEnd);
			
			// AllowDuplicates, when present, sets both flags to the same value; otherwise each
			// flag reads its own parameter and defaults to false.
			if (stepParameters.GetSingleValue("AllowDuplicates") != null)		// Defaults to false
			{
				allowDuplicateDetail = stepParameters.GetSingleValueBoolean("AllowDuplicates");
				allowDuplicateSummary = stepParameters.GetSingleValueBoolean("AllowDuplicates");
			}
			else
			{
				allowDuplicateDetail = stepParameters.GetSingleValueBoolean("AllowDetailDuplicates", false);
				allowDuplicateSummary = stepParameters.GetSingleValueBoolean("AllowSummaryDuplicates", false);
			}
			
			dbLoadUseBulkLoad = stepParameters.GetSingleValueBoolean("UseBulkLoading", true);		// Defaults to true

			bool dbLoadUseDatedFiles = stepParameters.GetSingleValueBoolean("UseDatedFiles", false);		// Defaults to false

			// In dated mode all three files must exist. A missing file throws before the try
			// block, so the exception reaches the caller unlogged and no finally block releases
			// the COM objects.
			if (dbLoadUseDatedFiles)
			{
				if (System.IO.File.Exists(System.IO.Path.Combine(processFolder, @"BillSummary_" + dateYYYYMMDD + @".txt")))
				{
					dbLoadItems.Add(new DBLoadItem("Summary", @"BillSummary_" + dateYYYYMMDD + @".txt"));
				}
				else
				{
					throw new System.IO.FileNotFoundException("BillSummary_" + dateYYYYMMDD + ".txt file not found");
				}

				if (System.IO.File.Exists(System.IO.Path.Combine(processFolder, @"BillDetail_" + dateYYYYMMDD + @".txt")))
				{
					dbLoadItems.Add(new DBLoadItem("BillDetail", @"BillDetail_" + dateYYYYMMDD + @".txt"));
				}
				else
				{
					throw new System.IO.FileNotFoundException("BillDetail_" + dateYYYYMMDD + ".txt file not found");
				}

				if (System.IO.File.Exists(System.IO.Path.Combine(processFolder, @"Ident_" + dateYYYYMMDD + @".txt")))
				{
					dbLoadItems.Add(new DBLoadItem("Ident", @"Ident_" + dateYYYYMMDD + @".txt"));
				}
				else
				{
					throw new System.IO.FileNotFoundException("Ident_" + dateYYYYMMDD + ".txt file not found");
				}
			}
			else		// Process supplied load parameters
			{
				// Each parameter item is scanned for keys named loadtype and filename, compared in
				// lower case. A filename is kept only if a valid loadtype appeared earlier in the
				// same item's enumeration. An invalid loadtype is logged and the item is skipped.
				// The filename stays null when no filename key is present.
				foreach (ParameterItem paramItem in stepParameters)
				{
					string loadType = null;
					string loadFilename = null;
                
					foreach (DictionaryEntry entry in paramItem)
					{
						if (entry.Key.ToString().ToLower() == "loadtype")
						{
							if (DBLoadItem.IsValidLoadType(entry.Value.ToString()))
							{
								loadType = entry.Value.ToString();
							}
							else
							{
								OnMessage(new JobStepMsgEventArgs("Unknown load type '" + entry.Value.ToString() + "'", JobLoggerSupport.MessageType.mtError));
							}
						}
						else if (entry.Key.ToString().ToLower() == "filename")
						{
							if (loadType != null)
							{
								loadFilename = entry.Value.ToString();
							}
						}
					}

					if (loadType != null)
					{
						dbLoadItems.Add(new DBLoadItem(loadType, loadFilename));
					}
				}
			}

			// Reached only from parameter mode, because dated mode either adds three items or
			// throws. The fallback also requires all three default files.
			if (dbLoadItems.Count == 0)	// If no params found, get legacy load params
			{
                // Search for the default BRABEVIO bill and ident export files if they exist
				
				if (System.IO.File.Exists(System.IO.Path.Combine(processFolder, @"BillSummary.txt")))
				{
					dbLoadItems.Add(new DBLoadItem("Summary", @"BillSummary.txt"));
				}
				else
				{
					throw new System.IO.FileNotFoundException("Summary load file not found.");
				}

				if (System.IO.File.Exists(System.IO.Path.Combine(processFolder, @"BillDetail.txt")))
				{
					dbLoadItems.Add(new DBLoadItem("BillDetail", @"BillDetail.txt"));
				}
				else
				{
					throw new System.IO.FileNotFoundException("Bill Detail load file not found.");
				}

				if (System.IO.File.Exists(System.IO.Path.Combine(processFolder, @"Ident.txt")))
				{
					dbLoadItems.Add(new DBLoadItem("Ident", @"Ident.txt"));
				}
				else
				{
					throw new System.IO.FileNotFoundException("Ident load file not found.");
				}
			}

			#endregion
			
			#region ' Show parameters '

			if (joblogShowStepParameters)
			{
				OnMessage(new JobStepMsgEventArgs("DBLoad Arguments are:"));

				if (dbLoadUseBulkLoad)
				{
					OnMessage(new JobStepMsgEventArgs("  Use Bulk Loading: True"));
				}
				else
				{
					OnMessage(new JobStepMsgEventArgs("  Use Bulk Loading: False"));
				}
				
				if (allowDuplicateDetail)
				{
					OnMessage(new JobStepMsgEventArgs("  Allow Detail Duplicates: True"));
				}
				else
				{
					OnMessage(new JobStepMsgEventArgs("  Allow Detail Duplicates: False"));
				}
				
				if (allowDuplicateSummary)
				{
					OnMessage(new JobStepMsgEventArgs("  Allow Summary Duplicates: True"));
				}
				else
				{
					OnMessage(new JobStepMsgEventArgs("  Allow Summary Duplicates: False"));
				}

				// Loads are numbered from 1 in the log.
				for (int dbLoadCounter = 0;dbLoadCounter < dbLoadItems.Count;dbLoadCounter++)
				{
					OnMessage(new JobStepMsgEventArgs("  Load #" + (dbLoadCounter + 1)));
					DBLoadItem dbLoadItem = (DBLoadItem)dbLoadItems[dbLoadCounter];
					OnMessage(new JobStepMsgEventArgs("    Load Type: '" + dbLoadItem.LoadType + @"'"));
					OnMessage(new JobStepMsgEventArgs("    Filename:  '" + dbLoadItem.LoadFilename + @"'"));
				}

				OnMessage(new JobStepMsgEventArgs(""));
			}
			
			#endregion
			#region ' Run DBLoad '
			
			try
			{
				#region ' Build the CBrabevioCBSLoad object '

				// Releases any loader left over from an earlier Execute before creating a new one.
				if (instanceCBSLoad != null)
				{
					ReflectionSupport.ReleaseCOMObject(instanceCBSLoad);
					instanceCBSLoad = null;
				}
				
				instanceCBSLoad = new CBrabevioCBSLoad();
				instanceCBSLoad.UseBulkLoad = dbLoadUseBulkLoad;
				// The handlers are attached before LoadGroupBegin, so every load in the group
				// raises its duplicate events into this step.
				instanceCBSLoad.SummaryDuplicateData += new __CBrabevioCBSLoad_SummaryDuplicateDataEventHandler(instanceCBSLoad_SummaryDuplicateData);
				instanceCBSLoad.DetailDuplicateData += new __CBrabevioCBSLoad_DetailDuplicateDataEventHandler(instanceCBSLoad_DetailDuplicateData);
				
				#endregion
				#region ' Check if we can open a new load group '
				
				// A false result is turned into an exception, so the catch block logs it and the
				// exit code stays at failure.
				if (!instanceCBSLoad.LoadGroupBegin())
				{
					throw new System.Exception("Unable to start a new load group");
				}

				#endregion
				
				#region ' Load files '
				
				// Zero marks an unrecognized type. Matching is case-insensitive: summary maps to
				// statement, acctdetail to account detail, billdetail to EPS detail and ident to
				// ident. An unknown type is logged and skipped without failing the step.
				EAdminCBSLoadTypes loadType = 0;
                
				for (int dbLoadIndex = 0;dbLoadIndex < dbLoadItems.Count;dbLoadIndex++)
				{
					loadType = 0;
					DBLoadItem dbLoadItem = (DBLoadItem)dbLoadItems[dbLoadIndex];
					
					if (joblogShowStepOutput)
					{
						OnMessage(new JobStepMsgEventArgs("Loading " + dbLoadItem.LoadType + " file..."));
					}
					
					if (dbLoadItem.LoadType.ToLower() == "summary")
					{
						loadType = EAdminCBSLoadTypes.cbsltStatement;
					}
					else if (dbLoadItem.LoadType.ToLower() == "acctdetail")
					{
						loadType = EAdminCBSLoadTypes.cbsltAccountDetail;
					}
					else if (dbLoadItem.LoadType.ToLower() == "billdetail")
					{
						loadType = EAdminCBSLoadTypes.cbsltEPSDetail;
					}
					else if (dbLoadItem.LoadType.ToLower() == "ident")
					{
						loadType = EAdminCBSLoadTypes.cbsltIdent;
					}
					else
					{
						OnMessage(new JobStepMsgEventArgs("  Unknown load type ' " + dbLoadItem.LoadType + "'", JobLoggerSupport.MessageType.mtError));
					}
                
					if (loadType != 0)
					{
						// Plain concatenation; it relies on Initialize having ensured the trailing
						// backslash.
						instanceCBSLoad.FileName = processFolder + dbLoadItem.LoadFilename;

						// A failed load marks the run unsuccessful, logs the loader's
						// LastErrorMessage and stops the remaining loads.
						if (instanceCBSLoad.LoadFileFromCBS(loadType))
						{
							if (joblogShowStepOutput)
							{
								OnMessage(new JobStepMsgEventArgs("  " + dbLoadItem.LoadType + " load completed. " + instanceCBSLoad.RecsLoadedCount + " records loaded."));
							}
						}
						else
						{
							allLoadsSuccessful = false;
							OnMessage(new JobStepMsgEventArgs("  Load of " + dbLoadItem.LoadType + " file failed: " + instanceCBSLoad.LastErrorMessage, JobLoggerSupport.MessageType.mtError));
							break;
						}
					}
				}
				
				// Also true when every item was skipped as unknown, because only a failed load
				// clears the flag.
				if (allLoadsSuccessful)
				{
					exitCode = Constants.EXITCODE_SUCCESS;
				}
				
				#endregion
			}
			catch (System.Exception e)
			{
				// The exception is logged rather than rethrown, and exitCode keeps its failure
				// value.
				OnMessage(new JobStepMsgEventArgs("**Error executing DBLoad: " + e.Message, JobLoggerSupport.MessageType.mtError));
			}
			finally
			{
				// LoadGroupEnd runs on every path through the try block that created the loader,
				// including when LoadGroupBegin returned false.
				if (instanceCBSLoad != null)
				{
					instanceCBSLoad.LoadGroupEnd();
				}

				// This also closes and releases the connection and settings object created by
				// Initialize, not just the loader.
				ReleaseCOMInstances();
			}
			
			return exitCode;
			
			#endregion
		}

		/// <summary>
		/// Disposing releases whatever COM objects remain and leaves the step uninitialized.
		/// </summary>
		public override void Dispose()
		{
			Dispose(true);
			// Take yourself off the Finalization queue to prevent finalization code from running a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases resources used by this class.
		/// </summary>
		/// <param name="disposing">If false, only releases unmanaged resources.</param>
		private void Dispose(bool disposing)
		{
			// If this method has been called once already.
			if (!this.disposed)
			{
				// See if this method call came from the Dispose method and not from the destructor.
				if (disposing)
				{
					// Release the COM objects
					ReleaseCOMInstances();
				}
			}
			// Both flags are set on every call, so a disposed step refuses to Execute until
			// Initialize runs again.
			disposed = true;
			initialized = false;
		}

		#endregion
	}
}
