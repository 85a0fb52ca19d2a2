using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using BRABEVIO.ProcessCommon.Trace;
using BRABEVIO.ProcessCommon.Date;
using BRABEVIO.ProcessCommon.Global;
using BRABEVIO.Process.Interfaces;

namespace BRABEVIO.Process.StepRunners
{
	/// <summary>
	/// Merges dated log files from the subfolders of one process folder into a single output file,
	/// and deletes files whose name date falls before a retention date.
	/// </summary>
	public class ScanProcessor
	{
		#region Private methods

		/// <summary>
		/// Scans years downward from the retain year to 1980 and parses the 8 characters at the
		/// first occurrence of a year as yyyyMMdd. For example, "scan20240105.log" with a retain
		/// date of 2024-01-10 gives 5 days, so the file matches. A parse failure or a match too
		/// short for 8 characters returns false straight away, and the older years are not tried.
		/// </summary>
		private bool MatchFilenameForCleanup(string filename, DateTime retainDate)
		{
			for(int tmpYear = retainDate.Year;tmpYear >= 1980;tmpYear--){
				int pos = filename.IndexOf(tmpYear.ToString());
				if(pos >= 0){
					try{
						DateTime tmpDate = DateTime.ParseExact(filename.Substring(pos,8),"yyyyMMdd",CultureInfo.InvariantCulture.DateTimeFormat);
						// A strictly positive day difference is required, so a file dated on the
						// retain date itself is kept.
						if(retainDate.Subtract(tmpDate).Days > 0){
							return true;
						}
					}
					catch (Exception){
						return false;
					}
				
				}
			}
			return false;
		}

		private void WriteMessage(JobLoggerSupport.MessageType messageType,string message)
		{
			if(messageCallback != null)
			{
				messageCallback(messageType,message);
			}
		}

		private void WriteMessage(string message)
		{
			WriteMessage(JobLoggerSupport.MessageType.Progress,message);
		}

		#endregion

		#region Public methods

		public delegate void MessageDelegate(JobLoggerSupport.MessageType messageType, string message);

		private string folderNameProcess = null;
		private MessageDelegate messageCallback = null; 

		#region Constructor methods

		public ScanProcessor():this(null,null)
        {
        }

		public ScanProcessor(string processFolderName)
			:this(processFolderName,null)
        {
        }


		/// <summary>
		/// Constructor taking the process folder name and a message callback.
		/// </summary>
		/// <param name="processFolderName">Default process folder name.</param>
		/// <param name="callbackFunction">Function callback to be provided to client.</param>
		public ScanProcessor(string processFolderName,MessageDelegate callbackFunction)
        {
			folderNameProcess = processFolderName;
			messageCallback = callbackFunction;		
        }

		#endregion

		#region Public methods

		/// <summary>
		/// Removes dated file(s) from the named folder
		/// </summary>
		/// <param name="retainDate">Prune files dated prior to this date</param>
		/// <param name="cleanSubfolders">Indicates whether to clean subfolders</param>
		/// <returns>Success or failure</returns>
		public int Cleanup(DateTime retainDate, bool cleanSubfolders)
		{
			int retVal = Constants.EXITCODE_SUCCESS;


			//Make sure we have somewhere to work on
			if(folderNameProcess == null)
			{
				//Nothing to work on
				throw new Exception("Process folder was not specified.");
			}

			// These counters span both the top-level folder and the subfolders, so the summary
			// line reports the two passes together.
			long totalFiles = 0;
			long removedFiles = 0;
			long failedFiles = 0;

			try
			{
				//cleans individual files
				WriteMessage("Cleaning folder '" + folderNameProcess + "'");

				System.IO.DirectoryInfo processDirectory = new DirectoryInfo(folderNameProcess);

				//Get some necessary server data
				processDirectory.GetFiles();

				//Process the filenames in the folder
				FileInfo[] fileList = processDirectory.GetFiles();
				// A failed delete downgrades the result to a warning and the loop moves on to the
				// next file. Only a failure to list the folder propagates out of the method.
				if(fileList != null){
					foreach(FileInfo file in fileList){
						totalFiles++;
						if(MatchFilenameForCleanup(file.Name,retainDate)){
							try{
								File.Delete(file.FullName);
								removedFiles++;
								WriteMessage("  Removed file '" + file.Name + "'");
							}
							catch(Exception exe){
 
								retVal = Constants.EXITCODE_WARNING;
								failedFiles++;
								WriteMessage("  Error removing file '" + file.FullName + "': " + exe.Message);
							}
						} 

					}
				}

			}
			catch(Exception)
			{
				throw;
			}

			//cleans subfolders

			try{
				if(cleanSubfolders){

					// Subfolder file names come from the snapshot taken when the collection was
					// built, so files created after that point are not considered.
					ServerFolderCollection serverFolders = new ServerFolderCollection(folderNameProcess);
				
					//Check for empty collections
					if(serverFolders.Count > 0)
					{
						//Process the collection
						foreach(ServerFolder serverFolder in serverFolders)
						{
							WriteMessage("Cleaning subfolder '" + serverFolder.ServerFolderName + "'");
							if(serverFolder.FolderFilenames != null){
								for (int i=0;i < serverFolder.FolderFilenames.Length;i++)
								{
									totalFiles++;
									
									if(MatchFilenameForCleanup(serverFolder.FolderFilenames[i],retainDate)){

										// The path is rebuilt from the process folder and
										// subfolder name because FolderFilenames holds bare names
										// only.
										string subFolderName = Path.Combine(folderNameProcess,serverFolder.ServerFolderName) ;
										string filePath = Path.Combine(subFolderName,serverFolder.FolderFilenames[i]);

										try{
											File.Delete(filePath);
											removedFiles++;
											WriteMessage("  Removed file '" + serverFolder.FolderFilenames[i] + "'");
										}
										catch(Exception exe){
											retVal = Constants.EXITCODE_WARNING;
											failedFiles++;
											WriteMessage("  Error removing file '" + serverFolder.FolderFilenames[i] + "': " + exe.Message);
										}
									} 
								}
							}
						}
					}
				}  
			}
			catch(Exception)
			{
				throw;
			}

			WriteMessage("");
			WriteMessage(totalFiles.ToString()+ " files checked, " + removedFiles.ToString() + " files removed, " + failedFiles.ToString()  + " files failed. " );
			return retVal;
		}	

		/// <summary>
		/// Consolidates log file(s) from multiple scanners into one file.
		/// </summary>
		/// <param name="logDateStart">Start date of the range of log files to be processed</param>
		/// <param name="logDateEnd">End date of the range of log files to be processed</param>
		/// <param name="flagRetainFileDate">TRUE if existing log files are to be kept and date-stamped, false if they are to be overwritten</param>
		/// <returns></returns>
		public int Consolidate(DateTime logDateStart, DateTime logDateEnd, 
			bool flagRetainFileDate, bool flagAllowMissingFiles, bool flagAllowEmptyFiles,
			IList excludeFileList,IList excludeFolderList )
		{

			// A "Pre" file name later reassigns this variable, but the output name has already
			// been built from it by then.
			string workingExtension = "CSR";
			string outputFilename = null;

			int retVal = Constants.EXITCODE_SUCCESS;

			ArrayList sourceFilenameList = new ArrayList();

			StringCollection excludeFolders = new StringCollection();

			BRABEVIOTrace.SectionStart("ScanProcessor::Consolidate");

			//Make sure we have somewhere to work on
			if(folderNameProcess == null)
			{
				//Nothing to work on
				BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Process folder was not specified.");
				BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
				throw new Exception("Process folder was not specified.");
			}

			//Construct the output filename. This will be in the Current folder 
			//unless we should retain it for a particular date.
			//--
			outputFilename = folderNameProcess;

			// With date retention the output is named after the end date of the range, for example
			// "20240131CSR.txt"; otherwise it is "CurrentCSR.txt". Either way the file sits in the
			// process folder itself.
			if(flagRetainFileDate)
			{
				outputFilename = Path.Combine(outputFilename,BRABEVIODate.ConvertDateToYYYYMMDD(logDateEnd));
			}
			else
			{
				outputFilename = Path.Combine(outputFilename,"Current");
			}

			//And now the file name itself
			outputFilename += workingExtension + ".txt";

			BRABEVIOTrace.WriteEntry("Output Filename: " + outputFilename);
			WriteMessage("Output Filename: " + outputFilename);


			//See if we need to remove the existing file
			if(File.Exists(outputFilename))
			{
				// A failed delete is only reported and processing continues. The StreamWriter
				// later opens in overwrite mode, so it replaces the file or fails there.
				try{
					File.Delete(outputFilename);
				}
				catch(Exception exc)
				{
					BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Unable to remove existing output file '" + outputFilename + "': " + exc.Message);
					WriteMessage(JobLoggerSupport.MessageType.Progress, "Unable to remove existing output file '" + outputFilename + "': " + exc.Message);
				}
			}

			//Construct a collection of the folders to be scanned for files
			ServerFolderCollection serverFolderCollection = new ServerFolderCollection(folderNameProcess);

			//Check for empty collections
			if(serverFolderCollection == null || serverFolderCollection.Count <= 0)
			{
				//Nothing to work on
				BRABEVIOTrace.WriteEntry(TraceLevel.Error,"There are no folders to consolidate.");
				BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
				throw new Exception("There are no folders to consolidate.");
			}

			DirectoryInfo processDirectory = null;

			//Construct a list of excluded folders, and since we are here, we know we have a 
			//working directory.
			try
			{
				processDirectory = new DirectoryInfo(folderNameProcess);

				excludeFolders.Clear();

				// Exclusions are wildcard specs resolved against the process folder's direct
				// subdirectories. The names are lower-cased so the comparison below ignores case.
				foreach(string spec in excludeFolderList)
				{
					foreach(DirectoryInfo di in processDirectory.GetDirectories(spec))
					{
						BRABEVIOTrace.WriteEntry("Excluding folder {0}...",di.FullName);
						excludeFolders.Add(di.Name.ToLower());
					}
				}

			}
			catch(Exception exc)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Unable to get directory information for '" + folderNameProcess + "': " + exc.Message);
				BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
				WriteMessage(JobLoggerSupport.MessageType.Error, "Unable to get directory information for '" + folderNameProcess + "': " + exc.Message);
				throw exc;
			}


			//Go through the server folder collection looking for files
			foreach(ServerFolder serverFolder in serverFolderCollection)
			{
				bool excludeFolder = false;
				
				//Check to see if this folder is already excluded.
				//--
				string specServerName = serverFolder.ServerFolderName.ToLower();

				// A folder is skipped only on an exact, case-insensitive match with a name
				// resolved from the exclude specs.
				foreach(string spec in excludeFolders)
				{
					
					//Exact match of the folder name
					if(specServerName == spec)
					{
						excludeFolder = true;
						break;
					}
				}

				if(excludeFolder)
				{
					BRABEVIOTrace.WriteEntry("Excluding folder '" + serverFolder.ServerFolderName + "'");
					WriteMessage(JobLoggerSupport.MessageType.Progress,"Excluding folder '" + serverFolder.ServerFolderName + "'");
					continue;
				}

				//From this point on, we are looking in every folder.
				//--
				BRABEVIOTrace.WriteEntry("Scanning folder {0}",serverFolder.ServerFolderName);

				DirectoryInfo serverFolderDirectory = null;

				try
				{
					serverFolderDirectory = new DirectoryInfo(Path.Combine(folderNameProcess,serverFolder.ServerFolderName));
				}
				catch(Exception exc)
				{
					BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Unable to get directory information for '" + Path.Combine(folderNameProcess,serverFolder.ServerFolderName) + "': " + exc.Message);
					BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
					WriteMessage(JobLoggerSupport.MessageType.Error, "Unable to get directory information for '" + Path.Combine(folderNameProcess,serverFolder.ServerFolderName) + "': " + exc.Message);
					throw exc;
				}

				//Exclude files in this folder
				//--
				BRABEVIOTrace.WriteEntry("Checking for excluded files");

				//Now that we have a folder to work in, go get all the files in the folder
				//that match the file spec. These are potential files to consolidate.
				if(serverFolder.FolderFilenames != null)
				{
					StringCollection excludeFiles = new StringCollection();
			
					//Find any files that match the exclude spec
					for(int i = 0; i < excludeFileList.Count;i++)
					{

						try
						{
							// Exclude specs are re-resolved in each subfolder, because the same
							// pattern can match different files in each one. An invalid spec is
							// only warned about, not treated as fatal.
							FileInfo[] filesToExclude = serverFolderDirectory.GetFiles(excludeFileList[i].ToString());

							if(filesToExclude != null && filesToExclude.Length > 0)
							{
								for(int j = 0; j < filesToExclude.Length;j++)
								{
									excludeFiles.Add(filesToExclude[j].Name.ToLower());
								}
							}

						}
						catch
						{
							BRABEVIOTrace.WriteEntry(TraceLevel.Error,"The exclude file spec '" + excludeFileList[i] + "' is not valid.");
							WriteMessage(JobLoggerSupport.MessageType.Warning, "The exclude file spec '" + excludeFileList[i] + "' is not valid.");
						}
					}

					BRABEVIOTrace.WriteEntry("Finding matching files");

					//Go through each day in the specified range...
					for(DateTime dateGenerator = logDateStart;dateGenerator <= logDateEnd;dateGenerator = dateGenerator.AddDays(1))
					{
					
						//Iterate through the files looking for files that match
						//the date of interest


						bool fileFound = false;

						// Every file in the folder whose name contains the day's yyyyMMdd is
						// added. Several files per day are all consolidated, in the order the
						// folder listing returned them.
						for(int j = 0;j < serverFolder.FolderFilenames.Length;j++)
						{
						
							bool excludeFile = false;

							//Check for exclusion
							for(int k = 0; k < excludeFiles.Count;k++)
							{
								if(excludeFiles[k] == serverFolder.FolderFilenames[j].ToLower())
								{
									BRABEVIOTrace.WriteEntry("Excluding file '" + Path.Combine(serverFolder.ServerFolderName,serverFolder.FolderFilenames[j]) + "'");
									WriteMessage(JobLoggerSupport.MessageType.Progress,"Excluding file '" + Path.Combine(serverFolder.ServerFolderName,serverFolder.FolderFilenames[j]) + "'");

									excludeFile = true;
									break;
								}
							}

							if(!excludeFile){
								//Does the file contain the date we're looking for
								//--
								if (serverFolder.FolderFilenames[j].ToLower().IndexOf(BRABEVIODate.ConvertDateToYYYYMMDD(dateGenerator)) < 0)
								{
									BRABEVIOTrace.WriteEntry("Excluding file '" + Path.Combine(serverFolder.ServerFolderName,serverFolder.FolderFilenames[j]) + "' because of date");
									continue;
								}
							
								//Hack to get around test mailboxes 19990903
								if (serverFolder.FolderFilenames[j].ToLower().IndexOf("pre") >= 0)
								{
									workingExtension = "Pre";
								}

								//Does it have any information (or at least exist)
								//--
								string fullFilename = Path.Combine(Path.Combine(folderNameProcess,serverFolder.ServerFolderName),serverFolder.FolderFilenames[j]);

								// With empty files disallowed, a zero-length file aborts the whole
								// consolidation with an exception, rather than just skipping that
								// file.
								if(!flagAllowEmptyFiles)
								{
										FileInfo info = new FileInfo(fullFilename);
										if(info == null)
										{
											BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Unable to get file size information for file '" + fullFilename + "'. Assuming zero.");
											BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
											throw new Exception("Unable to get file size information for file '" + fullFilename + "'. Assuming zero.");
										}
										if(info.Length == 0)
										{
											BRABEVIOTrace.WriteEntry(TraceLevel.Error,"File '" + fullFilename + "' is empty.");
											BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
											throw new Exception("File '" + fullFilename + "' is empty.");
										}
								}

								//OK we found a file of potential interest
								BRABEVIOTrace.WriteEntry("Adding file '{0}' to consolidation list",fullFilename);
								sourceFilenameList.Add(fullFilename);
								fileFound = true;
							}
						}

					
						//Check to see if we are missing files
						if(!fileFound)
						{
							// Each folder must supply at least one file for each day in the range
							// unless missing files are allowed; otherwise the run stops with
							// FileNotFoundException.
							if(!flagAllowMissingFiles)
							{
								BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Missing file in folder '" + serverFolder.ServerFolderName + "' for " + BRABEVIODate.ConvertDateToYYYYMMDD(dateGenerator));
								BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
								throw new System.IO.FileNotFoundException("Missing file in folder '" + serverFolder.ServerFolderName + "' for " + BRABEVIODate.ConvertDateToYYYYMMDD(dateGenerator));
							}
							else
							{
								BRABEVIOTrace.WriteEntry(TraceLevel.Warning,"Missing file in folder '" + serverFolder.ServerFolderName + "' for " + BRABEVIODate.ConvertDateToYYYYMMDD(dateGenerator));
								WriteMessage(JobLoggerSupport.MessageType.Warning, "Missing file in folder '" + serverFolder.ServerFolderName + "' for " + BRABEVIODate.ConvertDateToYYYYMMDD(dateGenerator));
							}
						
						}
					}//End of outer for loop
				}
			}

			//Check to see if there are files in the list
			//--
			if(sourceFilenameList.Count <= 0)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error,"No files were found to consolidate");
				BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
				WriteMessage(JobLoggerSupport.MessageType.Error, "No files were found to consolidate");

				return Constants.EXITCODE_FAILURE;
			}

			//Attempt to do the consolidation
			//--
			try
			{
				// Overwrite mode truncates any output that survived the earlier delete attempt.
				StreamWriter sw = new StreamWriter(outputFilename,false);

				long totalLines = 0;
				long totalFiles = 0;

				//Iterate through the files found
				for(int i = 0;i < sourceFilenameList.Count;i++)
				{
					// A failing source file downgrades the result to a warning. Lines already
					// written from that file stay in the output.
					try
					{
						string line = null;
						int recordCnt = 0;
						using(StreamReader sr = new StreamReader(sourceFilenameList[i].ToString(), Encoding.UTF8,false,4096))
						{
							while((line = sr.ReadLine()) != null)
							{
								//Skip lines containing end-of-file markers
								if(line.IndexOf('\u001A') >= 0)
								{
									continue;
								}

								sw.WriteLine(line);
								recordCnt++;
							}
						}

						// Flushing after each source file means the output holds all data from the
						// completed files if a later file fails.
						sw.Flush();

						totalLines += recordCnt;
						totalFiles++;
						BRABEVIOTrace.WriteEntry("Appended " + recordCnt.ToString() + " records from '" + sourceFilenameList[i].ToString() + "'");
						WriteMessage("Appended " + recordCnt.ToString() + " records from '" + sourceFilenameList[i].ToString() + "'");
					}
					catch(Exception exc)
					{
						retVal = Constants.EXITCODE_WARNING;
						BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Error consolidating file: '" + sourceFilenameList[i].ToString() + "': " + exc.Message);
						WriteMessage("Error consolidating file: '" + sourceFilenameList[i].ToString() + "': " + exc.Message);
					}
				}

				//Cleanup
				sw.Close();
		
				// Only the success and warning outcomes are reported here, since a failure in this
				// block is rethrown instead.
				if(retVal == Constants.EXITCODE_SUCCESS)
				{
					BRABEVIOTrace.WriteEntry("Consolidation completed. " + totalLines.ToString() + " records from " + totalFiles.ToString() + " files.");
					WriteMessage("Consolidation completed. " + totalLines.ToString() + " records from " + totalFiles.ToString() + " files.");
				}
				else if(retVal == Constants.EXITCODE_WARNING)
				{
					BRABEVIOTrace.WriteEntry("Consolidation completed with warnings. " + totalLines.ToString() + " records from " + totalFiles.ToString() + " files.");
					WriteMessage("Consolidation completed with warnings. " + totalLines.ToString() + " records from " + totalFiles.ToString() + " files.");
				}
	
			}
			catch(Exception exc)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error,"Consolidation failed: " + exc.Message);
				BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
				WriteMessage("Consolidation failed: " + exc.Message);
				throw exc;
			}

			BRABEVIOTrace.WriteEntry("Return code = {0}",retVal);
			BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");


			return retVal;
		}

		#endregion

		#endregion
	}
}
