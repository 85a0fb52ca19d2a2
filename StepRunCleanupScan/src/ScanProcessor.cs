using System;
using BRABEVIO.ProcessCommon.Trace;
using BRABEVIO.ProcessCommon.Date;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using static BRABEVIO.Process.Interfaces.JobLoggerSupport;
using BRABEVIO.ProcessCommon.Global;

namespace BRABEVIO.Process.StepRunners
{
	/// <summary>
	/// This class scans a folder (and possibly subfolders) of job logs for various deletion and consolidation tasks
	/// </summary>
	public class ScanProcessor
	{

		/// <summary>
		/// This delegate is used for writing message lines out to a log
		/// </summary>
		public delegate void MessageDelegate(MessageType messageType, string message);

		/// <summary>
		/// This is the function that handles the callback
		/// </summary>
		MessageDelegate messageCallback = null;

		/// <summary>
		/// This is the folder this step run initialization is processing
		/// </summary>
		string folderNameProcess = null;

		/// <summary>
		/// Creates a scan processor without a process folder or message callback.
		/// </summary>
		public ScanProcessor() : this(null, null) {}

		/// <summary>
		/// Creates a scan processor for the specified folder, without a message callback.
		/// </summary>
		/// <param name="processFolderName">The folder to begin processing</param>
		public ScanProcessor(string processFolderName) : this(processFolderName, null) {}

		/// <summary>
		/// Creates a scan processor for the specified folder, reporting messages through the specified callback.
		/// </summary>
		/// <param name="processFolderName">The folder to begin processing</param>
		/// <param name="callbackFunction">The function that receives message lines</param>
		public ScanProcessor(string processFolderName, MessageDelegate callbackFunction)
		{

			// A null folder is accepted here and only rejected when Cleanup or Consolidate runs.
			folderNameProcess = processFolderName;

			messageCallback = callbackFunction;

		}

		/// <summary>
		/// This method is called internally for every filename to check whether it contains a date
		/// (yyyyMMdd) that falls before the retain date.
		/// </summary>
		/// <param name="filename">The filename being determined if it needs to be cleaned out</param>
		/// <param name="retainDate">The date to retain from</param>
		/// <returns>A value indicating whether the data files should be removed</returns>
		private bool MatchFilenameForCleanup(string filename, DateTime retainDate)
		{

			// See if filename contains a year from the retain year back to 1980

			for (int i = retainDate.Year; i >= 1980; i--)
			{
				// Only the first occurrence of each year string is tried. Years after the retain
				// year are never searched, so a name holding only later years is always kept. The
				// eight characters starting at the match must parse as yyyyMMdd.
				int index = filename.IndexOf(i.ToString());
				if (index >= 0)
				{
					// A failed parse keeps the file and ends the search without trying earlier
					// years. This includes a year too close to the end of the name to leave eight
					// characters.
					try
					{

						// YEAR was found in the filename - grab the date
						DateTime fileDate = DateTime.ParseExact(filename.Substring(index, 8), "yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);

						// Determine if the file date is prior to retain date
						TimeSpan timeBeforeRetainDate = retainDate.Subtract(fileDate);

						// Days counts whole days only. With a retain date at 10:00, a file dated
						// the day before gives 1 day 10 hours and is removed. A file dated on the
						// retain day gives 10 hours, so Days is 0 and it is kept. If the parsed
						// date is not earlier, the loop goes on with earlier years.
						if (timeBeforeRetainDate.Days > 0)
						{
							// found date falls outside range; Delete this file
							return true;
						}

					}
					catch (Exception)
					{
						return false;
					}
				}
			}

			return false;

		}

		/// <summary>
		/// Internal function - Writes message data back to the caller
		/// </summary>
		/// <param name="messageType">A value indicating the message type</param>
		/// <param name="message">Message text</param>
		private void WriteMessage(MessageType messageType, string message)
		{

			// A processor built without a callback runs silently.
			if (messageCallback != null)
				messageCallback(messageType, message);

		}

		/// <summary>
		/// Internal function - Writes message data back to the caller
		/// </summary>
		/// <param name="message">Message text</param>
		private void WriteMessage(string message)
		{
			this.WriteMessage(BRABEVIO.Process.Interfaces.JobLoggerSupport.MessageType.Normal, message);
		}

		/// <summary>
		/// This method cleans out any obsolete data files based on the retain date.
		/// </summary>
		/// <param name="retainDate">The date to retain based on</param>
		/// <param name="cleanSubfolders">A value indicating whether the cleaning process should extend to subfolders</param>
		/// <returns>The exit code of the cleanup</returns>
		public int Cleanup(DateTime retainDate, bool cleanSubfolders)
		{
            // Starts as success and only drops to warning when a single file cannot be deleted;
            // any other failure is thrown, not returned.
            int intFinalReturnCode = Constants.EXITCODE_SUCCESS;

			if (folderNameProcess == null)
			{
				throw new Exception("Process folder was not specified.");
			}

			long fileCountTotal = 0;
			long fileCountRemoved = 0;
			long fileCountFailed = 0;

			try
			{
				try
				{
					WriteMessage("Cleaning folder '" + folderNameProcess + "'");

					DirectoryInfo di = new DirectoryInfo(folderNameProcess);
					di.GetFiles();

					// Only the files directly in the process folder; subfolders are handled below,
					// and only when cleanSubfolders is set.
					foreach (FileInfo fi in di.GetFiles())
					{
						fileCountTotal++;

						if (MatchFilenameForCleanup(fi.Name, retainDate))
						{
							// Remove this file
							try 
							{
								File.Delete(fi.FullName);
								fileCountRemoved++;
								WriteMessage("  Removed file '" + fi.Name + "'");
							}
							catch (Exception exc)
							{
                                // A file that cannot be deleted does not stop the scan; it is
                                // counted as failed and turns the result into a warning.
                                intFinalReturnCode = Constants.EXITCODE_WARNING;
								fileCountFailed++;
								WriteMessage("  Error removing file '" + fi.FullName + "': " + exc.Message);
							}
						}
					}

					// Process subfolders if indicated
					if (cleanSubfolders)
					{
						ServerFolderCollection serverFolders = new ServerFolderCollection(folderNameProcess);

						// See if there are any folders that apply
						if ((serverFolders != null) && (serverFolders.Count > 0))
						{
							// Loop thru each folder
							foreach (ServerFolder currFolder in serverFolders)
							{
								WriteMessage("Cleaning subfolder '" + currFolder.ServerFolderName + "'");

								if (currFolder.FolderFilenames != null)
								{
									for (int j = 0; j < currFolder.FolderFilenames.Length; j++)
									{
										// Subfolder files add to the same counters, so the summary
										// line covers both levels.
										fileCountTotal++;

										if (MatchFilenameForCleanup(currFolder.FolderFilenames[j], retainDate))
										{
											// The full path is rebuilt from the process folder,
											// the subfolder name and the bare file name.
											string currPath = Path.Combine(folderNameProcess, currFolder.ServerFolderName);
											string currFilename = Path.Combine(currPath, currFolder.FolderFilenames[j]);
											// Remove this file
											try 
											{
												File.Delete(currFilename); 
												fileCountRemoved++;
												WriteMessage("  Removed file '" + currFolder.FolderFilenames[j] + "'");
											}
											catch (Exception exc)
											{
                                                intFinalReturnCode = Constants.EXITCODE_WARNING;
												fileCountFailed++;
												WriteMessage("  Error removing file '" + currFolder.FolderFilenames[j] + "': " + exc.Message);
											}
										}
									}
								}
							}
						}
					}

				}
				catch (Exception)
				{
					throw;
				}

				// Completed, report totals and return the exit code
				this.WriteMessage("");
				// The totals are written only when the whole scan finishes; an exception from
				// listing skips them.
				this.WriteMessage(fileCountTotal.ToString() + " files checked, " + fileCountRemoved.ToString() + " files removed, " + fileCountFailed.ToString() + " files failed. ");

                return intFinalReturnCode;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// This method consolidates the log data files for a specified date range into a single
		/// input file used for processing.
		/// </summary>
		/// <param name="logDateStart">First date of the range</param>
		/// <param name="logDateEnd">Last date of the range</param>
		/// <param name="flagRetainFileDate">A value indicating whether the output file is named after the end date</param>
		/// <param name="flagAllowMissingFiles">A value indicating whether a missing file for a date is only a warning</param>
		/// <param name="flagAllowEmptyFiles">A value indicating whether empty files are allowed</param>
		/// <param name="excludeFileList">File specs to be excluded</param>
		/// <param name="excludeFolderList">Folder specs to be excluded</param>
		/// <returns>The exit code of the consolidation</returns>
		public int Consolidate(DateTime logDateStart, DateTime logDateEnd, bool flagRetainFileDate, bool flagAllowMissingFiles, bool flagAllowEmptyFiles, IList excludeFileList, IList excludeFolderList)
		{
			// This suffix is appended right after the date or "Current", with no separator.
			string strPrePost = "CSR";
			string strOutputFilename = null;
            int intFinalReturnCode = Constants.EXITCODE_SUCCESS;
			ArrayList arValidFiles = new ArrayList();
			StringCollection excludeLogFolders = new StringCollection();

			BRABEVIOTrace.SectionStart("ScanProcessor::Consolidate");
         
            // Get folder name being processed
			if (folderNameProcess == null)
			{
                BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Process folder was not specified.");
                BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
				throw new Exception("Process folder was not specified.");
			}

			// ** First, build the name of the output file
			strOutputFilename = folderNameProcess;
			// With flagRetainFileDate the output is named after the end date as built by
			// BRABEVIODate.ConvertDateToYYYYMMDD, followed by "CSR.txt"; otherwise it is
			// "CurrentCSR.txt". Both sit directly in the process folder.
			if (flagRetainFileDate)
			{
				strOutputFilename = Path.Combine(strOutputFilename, BRABEVIODate.ConvertDateToYYYYMMDD(logDateEnd));
			}
			else
			{
				strOutputFilename = Path.Combine(strOutputFilename, "Current");
			}

			// The output file name ends with the suffix and the .txt extension
			strOutputFilename += strPrePost + ".txt";

            BRABEVIOTrace.WriteEntry("Output Filename: " + strOutputFilename);
            this.WriteMessage("Output Filename: " + strOutputFilename);

			// remove output file if it exists
			if (File.Exists(strOutputFilename))
			{
				// A failed delete is only reported and the run continues; opening the output for
				// overwrite further down decides whether it can be written.
				try
				{
					File.Delete(strOutputFilename);
				}
				catch (Exception exc)
				{
                    BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Unable to remove existing output file '" + strOutputFilename + "': " + exc.Message);
					this.WriteMessage(MessageType.Error, "Unable to remove existing output file '" + strOutputFilename + "': " + exc.Message);
				}
			}

			// Figure out which folders to process
			ServerFolderCollection serverFolders = new ServerFolderCollection(folderNameProcess);

			// See if there are any folders that apply
			if ((serverFolders == null) || (serverFolders.Count <= 0))
			{
                BRABEVIOTrace.WriteEntry(TraceLevel.Error, "There are no folders to consolidate.");
                BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
                throw new Exception("There are no folders to consolidate.");
			}

			// ** Folder list has been built; Now build list of excluded folders
			DirectoryInfo di = null;
			try
			{
				di = new DirectoryInfo(folderNameProcess);
				excludeLogFolders.Clear();
				// Each exclude folder entry is a search pattern matched against the direct
				// subfolders of the process folder. An invalid pattern aborts the whole
				// consolidation. Matches are stored lowercased so the comparison below ignores
				// case.
				foreach(string folder in excludeFolderList)
				{
					foreach (DirectoryInfo diFolderExcluded in di.GetDirectories(folder))
					{
						BRABEVIOTrace.WriteEntry("Excluding folder {0}...", diFolderExcluded.FullName);
						excludeLogFolders.Add(diFolderExcluded.Name.ToLower());
					}
				}
			}
			catch (Exception exc)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Unable to get directory information for '" + folderNameProcess + "': " + exc.Message);
                BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
                this.WriteMessage(MessageType.SevereError, "Unable to get directory information for '" + folderNameProcess + "': " + exc.Message);
				throw exc;
			}

			// Loop thru each server folder
			foreach (ServerFolder currFolder in serverFolders)
			{
				bool skip = false;

				// determine if current folder needs to be excluded
				string checkFolder = currFolder.ServerFolderName.ToLower();
				foreach (string folder in excludeLogFolders)
				{
					if (checkFolder == folder)
					{
						skip = true;
						break;
					}
				}
					
				if (skip)
				{
					BRABEVIOTrace.WriteEntry("Excluding folder '" + currFolder.ServerFolderName + "'");
					this.WriteMessage(MessageType.Normal, "Excluding folder '" + currFolder.ServerFolderName + "'");
				}
				else
				{
					BRABEVIOTrace.WriteEntry("Scanning folder {0}", currFolder.ServerFolderName);

					// Figure out the files in the directory
					DirectoryInfo diCurr = null;
					try
					{
						diCurr = new DirectoryInfo(Path.Combine(folderNameProcess, currFolder.ServerFolderName));
					}
					catch (Exception exc)
					{
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Unable to get directory information for '" + Path.Combine(folderNameProcess, currFolder.ServerFolderName) + "': " + exc.Message);
                        BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
                        this.WriteMessage(MessageType.SevereError, "Unable to get directory information for '" + Path.Combine(folderNameProcess, currFolder.ServerFolderName) + "': " + exc.Message);
						throw exc;
					}

					// See if the current folder has files
					BRABEVIOTrace.WriteEntry("Checking for excluded files");
					// A folder without a file list is skipped entirely, with no missing-file check
					// for any date.
					if (currFolder.FolderFilenames != null)
					{
						StringCollection excludeLogs = new StringCollection();
												
						// Find files matching the exclude list
						for (int j = 0; j < excludeFileList.Count; j++)
						{
							try
							{							
								// Exclude file specs are patterns evaluated against the files on
								// disk in each folder. An invalid one is only a warning, unlike an
								// invalid folder pattern above.
								FileInfo[] fiFiles = diCurr.GetFiles(excludeFileList[j].ToString());
								if ((fiFiles != null) && (fiFiles.Length > 0))
								{
									// Add to list of files to be excluded							
									for (int k = 0; k < fiFiles.Length; k++)
										excludeLogs.Add(fiFiles[k].Name.ToLower());
								}
							}
							catch
							{
								// Bad file spec in exclude list
                                BRABEVIOTrace.WriteEntry(TraceLevel.Warning, "The exclude file spec '" + excludeFileList[j] + "' is not valid.");
                                this.WriteMessage(MessageType.Warning, "The exclude file spec '" + excludeFileList[j] + "' is not valid.");
							}
						}
						
												
						// The date range includes both ends; a start later than the end adds
						// nothing for this folder.
						BRABEVIOTrace.WriteEntry("Finding matching files");

						// Loop thru the specified date range, searching for log files that match
						for (DateTime logDateCurr = logDateStart; logDateCurr <= logDateEnd; logDateCurr = logDateCurr.AddDays(1))
						{
							// Build date string for file
							string searchString = BRABEVIODate.ConvertDateToYYYYMMDD(logDateCurr);

							// Track whether we found a match
							bool matchFound = false;

							// Check each file in the folder
							for (int j = 0; j < currFolder.FolderFilenames.Length; j++)
							{
								bool skipFile = false;

								// check if file is on the exclude list
								for (int k = 0; k < excludeLogs.Count; k++)
								{
									// Whole file names are compared, ignoring case.
									if (excludeLogs[k] == currFolder.FolderFilenames[j].ToLower())
									{
										BRABEVIOTrace.WriteEntry("Excluding file '" + Path.Combine(currFolder.ServerFolderName, currFolder.FolderFilenames[j]) + "'");
										this.WriteMessage(MessageType.Normal, "Excluding file '" + Path.Combine(currFolder.ServerFolderName, currFolder.FolderFilenames[j]) + "'");
										skipFile = true;
										break;
									}
								}

								// A file matches a date when its lowercased name contains that
								// date string anywhere. Several files may match the same date, and
								// all of them are added.
								if (!skipFile)
								{
								
									// See if the date field matches the current date
									if (currFolder.FolderFilenames[j].ToLower().IndexOf(searchString) < 0)
									{
										// This is not the matching date
										BRABEVIOTrace.WriteEntry("Excluding file '" + Path.Combine(currFolder.ServerFolderName, currFolder.FolderFilenames[j]) + "' because of date");
									}
									else
									{
										// see if the found file is a PRE 
										if (currFolder.FolderFilenames[j].ToLower().IndexOf("pre") >= 0)
										{
											strPrePost = "Pre";
										}
                                    
										// Build file name
										string strCurrFilename = Path.Combine(Path.Combine(folderNameProcess, currFolder.ServerFolderName), currFolder.FolderFilenames[j]);
										// determine if we're allowing empty files
										if (!flagAllowEmptyFiles)
										{
											// Check for a file size of zero
											FileInfo fileInfo = new FileInfo(strCurrFilename);
											// When empty files are not allowed, one zero-length
											// match aborts the whole consolidation before the
											// output is written.
											if (fileInfo == null)
											{
												// Unable to get file size info, bail out
												BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Unable to get file size information for file '" + strCurrFilename + "'. Assuming zero.");
                                                BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
                                                throw new Exception("Unable to get file size information for file '" + strCurrFilename + "'. Assuming zero.");
											}
											else
											{
												// check file size
												if (fileInfo.Length == 0)
												{
													// File size is zero, this is a fatal error
													BRABEVIOTrace.WriteEntry(TraceLevel.Error, "File '" + strCurrFilename + "' is empty.");
                                                    BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
                                                    throw new Exception("File '" + strCurrFilename + "' is empty.");
												}
											}
										}
                                    
										// Add to list of valid files
										BRABEVIOTrace.WriteEntry("Adding file '{0}' to consolidation list", strCurrFilename);
										// Files are collected in folder order, then date order,
										// then file-list order, and are written to the output in
										// that same order.
										arValidFiles.Add(strCurrFilename);
                                    
										// Flag that we've found a match
										matchFound = true;
									}
								}
							}

							// See if a log was found
							if (!matchFound)
							{
								// Without flagAllowMissingFiles, one date with no file in this
								// folder aborts everything; with it, the date is only a warning.
								if (!flagAllowMissingFiles)
								{
									// No matching file found for this folder on this date, this is a fatal error
									BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Missing file in folder '" + currFolder.ServerFolderName + "' for " + BRABEVIODate.ConvertDateToYYYYMMDD(logDateCurr));
                                    BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
                                    throw new FileNotFoundException("Missing file in folder '" + currFolder.ServerFolderName + "' for " + BRABEVIODate.ConvertDateToYYYYMMDD(logDateCurr));
								}
								else
								{
									BRABEVIOTrace.WriteEntry(TraceLevel.Warning, "Missing file in folder '" + currFolder.ServerFolderName + "' for " + BRABEVIODate.ConvertDateToYYYYMMDD(logDateCurr));
                                    this.WriteMessage(MessageType.Warning, "Missing file in folder '" + currFolder.ServerFolderName + "' for " + BRABEVIODate.ConvertDateToYYYYMMDD(logDateCurr));
								}
							}
						}
					}
				}
			}

			// ** Valid files list has been built; Now validate that there are files to consolidate
			if (arValidFiles.Count <= 0)
			{
				// there were no log files found to consolidate
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "No files were found to consolidate");
                BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
                this.WriteMessage(MessageType.SevereError, "No files were found to consolidate");
				// Returns failure instead of throwing. No output is written, though an existing
				// output file was already deleted above.
				return Constants.EXITCODE_FAILURE;
			}

			// ** Valid file names collection has been built; Now append each file to the final log file
			try
			{
				// Create the resulting output log, overwriting any existing file
				using (StreamWriter sw = new StreamWriter(strOutputFilename, false))
				{
					long totalCountRecords = 0;
					long totalCountFiles = 0;

					// Loop thru each file to be consolidated
					for (int i = 0; i < arValidFiles.Count; i++)
					{
						// A file that fails while being read only turns the result into a warning.
						// Lines already copied from it stay in the output, but its records are not
						// added to the totals.
						try
						{
							// Read active file in and write contents to resulting output log
							int currCountRecords = 0;
							// Input is decoded as UTF-8; byte-order marks are not used to switch
							// to another encoding.
							using (StreamReader sr = new StreamReader(arValidFiles[i].ToString(), Encoding.UTF8, false, 4096))
							{
								string strLine = null;
								// Read each line
								while ((strLine = sr.ReadLine()) != null)
								{
									// skip any line containing the EOF character
									if (strLine.IndexOf((char)26) < 0)
									{
										sw.WriteLine(strLine);
										currCountRecords++;
									}
								}
							}

							// Each file's lines are pushed to the output before the next input is
							// opened.
							sw.Flush();

							// Update counters
							totalCountRecords += currCountRecords;
							totalCountFiles++;

							BRABEVIOTrace.WriteEntry("Appended " + currCountRecords.ToString() + " records from '" + arValidFiles[i].ToString() + "'");
							this.WriteMessage("Appended " + currCountRecords.ToString() + " records from '" + arValidFiles[i].ToString() + "'");
						}
						catch (Exception exc)
						{
							// unable to consolidate this file, flag a warning
                            intFinalReturnCode = Constants.EXITCODE_WARNING;
							BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Error consolidating file: '" + arValidFiles[i].ToString() + "': " + exc.Message);
							this.WriteMessage("Error consolidating file: '" + arValidFiles[i].ToString() + "': " + exc.Message);
						}
					}

					sw.Close();

					// The code can only be success or warning here, so exactly one summary is
					// written.
					if (intFinalReturnCode == Constants.EXITCODE_SUCCESS)
					{
						BRABEVIOTrace.WriteEntry("Consolidation completed. " + totalCountRecords.ToString() + " records from " + totalCountFiles.ToString() + " files.");
						this.WriteMessage("Consolidation completed. " + totalCountRecords.ToString() + " records from " + totalCountFiles.ToString() + " files.");
					}
					else if (intFinalReturnCode == Constants.EXITCODE_WARNING)
					{
						BRABEVIOTrace.WriteEntry("Consolidation completed with warnings. " + totalCountRecords.ToString() + " records from " + totalCountFiles.ToString() + " files.");
						this.WriteMessage("Consolidation completed with warnings. " + totalCountRecords.ToString() + " records from " + totalCountFiles.ToString() + " files.");
					}
				}
			}
			catch (Exception exc)
			{
				// Failure to open or write the output is logged and rethrown rather than returned
				// as an exit code.
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Consolidation failed: " + exc.Message);
                BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");
                this.WriteMessage("Consolidation failed: " + exc.Message);
				throw exc;
			}

            BRABEVIOTrace.WriteEntry("Return code = {0}", intFinalReturnCode);
            BRABEVIOTrace.SectionEnd("ScanProcessor::Consolidate");

            return intFinalReturnCode;
		}

	}
}
