using System;
using System.Collections;
using BRABEVIO.Process.Interfaces;
using BRABEVIO.ProcessCommon.Global;
using BRABEVIO.ProcessCommon.IO;
using BRABEVIO.ProcessCommon.IO.FileTransfer;
using BRABEVIO.ProcessCommon.Trace;

namespace BRABEVIO.Process.StepRunners
{
	/// <summary>
	/// Job step runner to support FTP file transfer service
	/// <FamilyGUID>DF3ED921-4836-4da1-A74E-240A47F1633B</FamilyGUID>
	/// <FamilyAlias>FileTransfer</FamilyAlias>
	/// <CategoryList>cx_Process Step Runners,cx_Process Step Runners-Miscellaneous</CategoryList>
	/// <PropertyUI name="cxPsr.StepRunFileTransfer">
	/// <ParameterGroup ID="from" sortOrder="1"/>
	/// <ParameterGroup ID="PreConfig" sortOrder="2"/>
	/// </PropertyUI>
	/// <Parameter name="from" default="<blank>" required="true" type="Integer" description="Identifies one or more set of parameters which describes a file transfer or delete request."/>
	/// <Parameter name="from[x].action" default="copy" required="false" type="String" description="The local file manipulation to be performed" allowedValues="copy=copy a file,delete=delete a file,move=move a file"/>
	/// <Parameter name="from[x].from" default="<blank>" required="true" type="String" description="The name of the file to manipulate;  may be an unqualified filename (i.e. fille.txt) or a UNC (i.e. \\computer\share\folder\file.txt)"/>
	/// <Parameter name="from[x].to" default="<blank>" required="false" type="String" description="For action=copy or action=move, the name of the file to copy/move the file to, may be an unqualified filename (i.e. foo.txt) or a UNC (i.e. \\computer\share\path\file.txt)"/>
	/// <Parameter group="from" name="from[x].overwrite" default="false" required="false" type="True/False" description="For action=copy or action=move, overwrite the output file if it already exists"/>
	/// <Parameter name="OpenType" defaultFrom="PreConfig.FTPOpenType" default="PreConfig" required="false" type="String" description="Windows Internet open access type to use with WinInet" allowedValues="PreConfig=PreConfig,Direct=Direct,Proxy=Proxy"/>
	/// <Parameter name="Passive" default="false" required="false" type="True/False" description="Use the FTP Passive feature?"/>
	/// <Parameter name="ProxyServer" defaultFrom="PreConfig.FTPProxyServer" default="<blank>" required="false" type="String" description="If OpenType=Proxy, the proxy server to use.  Minimal validation is performed on this parameter"/>
	/// <Parameter name="ProxyServerBypass" defaultFrom="PreConfig.FTPProxyServerBypass" default="<blank>" required="false" type="String" description="If OpenType=Proxy, servers NOT to use the proxyServer with.  Minimal validation is performed on this parameter"/>
	/// <Parameter name="ServerName" default="<blank>" required="true" type="String" description="The FTP server to connect to"/>
	/// <Parameter name="TransferType" default="binary" required="false" type="String" description="The type of data transfer from the FTP server" allowedValues="ascii=ascii,binary=binary"/>
	/// <Parameter name="type" default="<blank>" required="true" type="String" description="The operating environment to perform the file manipulations relative to" allowedValues="ftp=ftp, windows=windows"/>
	/// <Parameter name="UserId" defaultFrom="PreConfig.FTPUserId" default="<blank>" required="false" type="String" description="The username to access the FTP server with.  When type=ftp an error will be thrown when UserPassword specified but the UserId is blank"/>
	/// <Parameter name="UserPassword" defaultFrom="PreConfig.FTPUserPassword" default="<blank>" required="false" type="String" description="The user's password to supply to the FTP server"/>
	/// </summary>
	public class StepRunFileTransfer : JobStepRunner
	{
		private bool disposed = false;
		private bool joblogShowStepOutput = true;
		private bool joblogShowStepParameters = true;
		private string processFolder = null;

		public StepRunFileTransfer() : base()
		{
		}

		public override void Initialize(ParameterItems configurationParameters)
		{
			this.processFolder = configurationParameters.GetSingleValue("ProcessFolder");
			// Guarantees a trailing separator so a file name can be appended directly, e.g.
			// "C:\Jobs" becomes "C:\Jobs\". A value that already ends in "\" is left as is, and
			// null stays null.
			if (this.processFolder != null && !this.processFolder.EndsWith("\\")) this.processFolder += "\\";

			this.joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
			this.joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);

		}

		/// <summary>
		/// Execute the job step.
		/// </summary>
		/// <param name="stepParameters">A hashtable of current job instance parameters which may be needed to run the step</param>
		public override int Execute(ParameterItems stepParameters)
		{
			IFileTransfer fileTransfer = null;
			ArrayList fileTransferList = new ArrayList();
			int currentExitCode = BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_FAILURE;			

			// get parameters
			bool continueOnError = stepParameters.GetSingleValueBoolean("continueOnError", false);
			string type = stepParameters.GetSingleValue("type");
			
			// instantiate a file transfer interface
			if (type != null && type.ToLower() == "ftp")
			{
				fileTransfer = new FileTransferFTP();
			}
			else if (type != null && type.ToLower() == "windows")
			{
				fileTransfer = new FileTransferWindows();
			}
			else
			{
				// The type is compared case-insensitively. A null or unknown type throws before
				// any file entry is read or logged.
				throw new ArgumentException("The type of the transfer is unknown");
			}


			ParameterItems filesToTransfer = stepParameters.GetMatching("from");
			foreach (ParameterItem parmItem in filesToTransfer)
			{
				FileTransferEntry entry = new FileTransferEntry();
				entry.filenameFrom = null;
				entry.filenameTo = null;
				entry.action = FileTransferEntry.TransferAction.fileCopy;
				entry.overwrite = false;

				// Sub-keys are matched case-insensitively and unknown keys are ignored. If a key
				// repeats, the last value read wins.
				foreach (DictionaryEntry de in parmItem)
				{
					if (de.Key.ToString().ToLower() == "from")
					{
						entry.filenameFrom = de.Value.ToString();
					}
					else if (de.Key.ToString().ToLower() == "to")
					{
						entry.filenameTo = de.Value.ToString();
					}
					else if (de.Key.ToString().ToLower() == "action")
					{
						if(de.Value.ToString().ToLower() == "copy")
						{
							entry.action = FileTransferEntry.TransferAction.fileCopy;
						}
						else if(de.Value.ToString().ToLower() == "delete")
						{
							entry.action = FileTransferEntry.TransferAction.fileDelete;
						}
						else if(de.Value.ToString().ToLower() == "move")
						{
							entry.action = FileTransferEntry.TransferAction.fileMove;
						}
						else
						{
							// Any unrecognised action falls back to copy rather than failing the
							// entry.
							entry.action = FileTransferEntry.TransferAction.fileCopy;
						}

					}
					else if (de.Key.ToString().ToLower() == "overwrite" && de.Value.ToString().ToLower() == "true")
					{
						entry.overwrite = true;
					}

					
				}

				// Entries without a "from" value are dropped silently and are not counted in the
				// logged File Count. If every entry lacks one, the step ends with the "no files"
				// warning.
				if (entry.filenameFrom != null)	fileTransferList.Add(entry);

			}

			if (this.joblogShowStepParameters)
			{
				this.OnMessage(new JobStepMsgEventArgs("FileTransfer arguments:"));

				this.OnMessage(new JobStepMsgEventArgs("  Type:              " + type));
				this.OnMessage(new JobStepMsgEventArgs("  Continue On Error: " + continueOnError));
				this.OnMessage(new JobStepMsgEventArgs("  File Count:        " + fileTransferList.Count));

				foreach (FileTransferEntry entry in fileTransferList)
				{
					this.OnMessage(new JobStepMsgEventArgs("    From: " + entry.filenameFrom + ", To: " + entry.filenameTo + ", Action: " + entry.action + ", Overwrite: " + entry.overwrite)); 
				}



				
			}

			// The connection settings are read only for FTP. The Windows transfer gets no
			// parameters.
			if (fileTransfer is FileTransferFTP)
			{
				// if specified on the parameter set, use parameter set instead of config parameters

				// get the proxyserver stuff first if needed
				string openType = stepParameters.GetSingleValue("OpenType", "PreConfig");

				bool passive = stepParameters.GetSingleValueBoolean("Passive", false);
				string proxyServer = stepParameters.GetSingleValue("ProxyServer", null);
				string proxyServerBypass = stepParameters.GetSingleValue("ProxyServerBypass", null);
				string serverName = stepParameters.GetSingleValue("ServerName", null);
				string transferType = stepParameters.GetSingleValue("TransferType", "binary");
				// An unrecognised transfer type is replaced with binary instead of raising an
				// error.
				if (transferType.ToLower() != "ascii" && transferType.ToLower() != "binary") transferType = "binary";
				string userId = stepParameters.GetSingleValue("UserId", null);
				string userPassword = stepParameters.GetSingleValue("UserPassword", null);

				// The server name is checked only for FTP, after the file list has already been
				// built and logged.
				if (serverName == null || serverName.Length == 0)
				{
					throw new ArgumentException("The server name was not specified");
				}

				if (this.joblogShowStepParameters)
				{
					// UserId and password go only to the trace, never to the job log.
					this.OnMessage(new JobStepMsgEventArgs("  Open Type:           " + openType));
					this.OnMessage(new JobStepMsgEventArgs("  Passive:             " + passive));
					if (proxyServer != null) this.OnMessage(new JobStepMsgEventArgs("  Proxy Server:        " + proxyServer));
					if (proxyServerBypass != null) this.OnMessage(new JobStepMsgEventArgs("  Proxy Server Bypass: " + proxyServerBypass));
					this.OnMessage(new JobStepMsgEventArgs("  Server Name:         " + serverName));
					this.OnMessage(new JobStepMsgEventArgs("  Transfer Type:       " + transferType));

					BRABEVIOTrace.SectionStart("FTP Parameters");
					BRABEVIOTrace.WriteEntry("Open Type:            {0}", openType);
					BRABEVIOTrace.WriteEntry("Passive:              {0}", passive);
					BRABEVIOTrace.WriteEntry("Proxy Server:         {0}", proxyServer);
					BRABEVIOTrace.WriteEntry("Proxy Server Bypass:  {0}", proxyServerBypass);
					BRABEVIOTrace.WriteEntry("Server Name:          {0}", serverName);
					BRABEVIOTrace.WriteEntry("Transfer Type:        {0}", transferType);
					BRABEVIOTrace.WriteEntry("UserId:               {0}", userId);
					// The password is masked in the trace. A null password stays null, so the
					// trace still shows whether one was supplied.
					BRABEVIOTrace.WriteEntry("User Password:        {0}", userPassword == null ? null : "********");
					BRABEVIOTrace.SectionEnd("FTP Parameters");
				}
		

				fileTransfer.Parameters.Add("OpenType", openType);
				fileTransfer.Parameters.Add("Passive", passive);
				fileTransfer.Parameters.Add("ProxyServer", proxyServer);
				fileTransfer.Parameters.Add("ProxyServerBypass", proxyServerBypass);
				fileTransfer.Parameters.Add("ServerName", serverName);
				fileTransfer.Parameters.Add("TransferType", transferType);
				fileTransfer.Parameters.Add("UserId", userId);
				fileTransfer.Parameters.Add("UserPassword", userPassword);
			}

			// Success is set once, before the loop. A continued failure lowers it to warning, and
			// nothing sets it back, so one failed file makes the whole step a warning.
			currentExitCode = BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_SUCCESS;

			// With an empty list no connection is opened at all.
			if (fileTransferList.Count > 0)
			{
				BRABEVIOTrace.WriteEntry("fileTransferList count is {0}", fileTransferList.Count);

				try
				{
					BRABEVIOTrace.WriteEntry("Opening connection...");
					// Opening is inside the try, so the finally block calls CloseConnection even
					// when OpenConnection itself threw. CloseConnection must therefore cope with a
					// connection that never opened.
					fileTransfer.OpenConnection();
					BRABEVIOTrace.WriteEntry("Connection opened");
					foreach (FileTransferEntry currentTransferEntry in fileTransferList)
					{
						try
						{
							BRABEVIOTrace.WriteEntry("Issuing FileTransfer {0}: from:{1}, to:{2}, overwrite:{3}...", currentTransferEntry.action, currentTransferEntry.filenameFrom, currentTransferEntry.filenameTo, currentTransferEntry.overwrite);

							if(currentTransferEntry.action == FileTransferEntry.TransferAction.fileCopy)
							{
								BRABEVIOTrace.WriteEntry("FileTransfer copy issued...");
								fileTransfer.CopyFile(currentTransferEntry.filenameFrom, currentTransferEntry.filenameTo, currentTransferEntry.overwrite);
							}
							else if(currentTransferEntry.action == FileTransferEntry.TransferAction.fileDelete)
							{
								BRABEVIOTrace.WriteEntry("FileTransfer delete issued...");
								fileTransfer.DeleteFile(currentTransferEntry.filenameFrom);
							}
							else if(currentTransferEntry.action == FileTransferEntry.TransferAction.fileMove)
							{
								BRABEVIOTrace.WriteEntry("FileTransfer move issued...");
								fileTransfer.MoveFile(currentTransferEntry.filenameFrom, currentTransferEntry.filenameTo, currentTransferEntry.overwrite);
							}
							else
							{
								// Thrown inside the per-file try, so with continueOnError on it is
								// handled like any other failed file.
								throw new Exception("Unknown file transfer action");
							}

							if (this.joblogShowStepOutput)
							{
								// For delete the target is normally null and shows as empty quotes
								// in the message.
								this.OnMessage(new JobStepMsgEventArgs("File transfer of '" + currentTransferEntry.filenameFrom + "' to '" + currentTransferEntry.filenameTo + "' completed successfully")); 
							}
					
						}
						catch (Exception fte)
						{
							if (!continueOnError)
							{
								// With continueOnError off, the first failure stops the remaining
								// files. Only the original message is kept in the new exception,
								// which the outer catch traces and rethrows.
								throw new Exception("File transfer of '" + currentTransferEntry.filenameFrom + "' to '" + currentTransferEntry.filenameTo + "' failed: " + fte.Message);
							}
							else
							{
								this.OnMessage(new JobStepMsgEventArgs("File transfer of '" + currentTransferEntry.filenameFrom + "' to '" + currentTransferEntry.filenameTo + "' failed: " + fte.Message, JobLoggerSupport.MessageType.Warning)); 
								currentExitCode = BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_WARNING;
							}
						}
				
					}
			

				}
				catch (Exception e)
				{
					BRABEVIOTrace.WriteEntry(System.Diagnostics.TraceLevel.Error, "Unable to complete file transfer: {0}", e.Message);
					throw e;
				}
				finally
				{
					fileTransfer.CloseConnection();
				}

			}
			else
			{
				this.OnMessage(new JobStepMsgEventArgs("No files were found to transfer", JobLoggerSupport.MessageType.Warning)); 
				currentExitCode = BRABEVIO.ProcessCommon.Global.Constants.EXITCODE_WARNING;				
			}

			return currentExitCode;
		}
		
		#region IDisposable Members

		public override void Dispose()
		{
			// Dispose of the object resources
			Dispose(true);

			// Take yourself off of the finalization queue
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Insert any code which needs to be done when this shareable library
		/// object is discarded by the garbage collector
		/// </summary>
		private void Dispose(bool disposing)
		{
			// Dispose of caller’s resources.
			if (!this.disposed)
			{
				
			}
			// The flag is set whether or not this is the first call, so repeated Dispose calls are
			// harmless.
			this.disposed = true;
		}
		
		#endregion

		/// <summary>
		/// Holds one parsed "from[x]" parameter set: source, optional target, action and overwrite
		/// flag.
		/// </summary>
		private class FileTransferEntry
		{
			public string filenameFrom = null;
			public string filenameTo = null;
			public TransferAction action = TransferAction.fileCopy;
			public bool overwrite = false;

			/// <summary>
			/// Values start at 1, so the default value 0 of an uninitialised enum matches none of
			/// the actions.
			/// </summary>
			public enum TransferAction {fileCopy = 1, fileDelete = 2, fileMove = 3};
		}
	}
}
