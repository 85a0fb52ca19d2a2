using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using BRABEVIO.ProcessCommon.Trace;

namespace BRABEVIO.ProcessCommon.IO.FileTransfer
{
	/// <summary>
	/// Summary description for FileTransferFTP
	/// </summary>
	public class FileTransferFTP : IFileTransfer, IDisposable
	{
		#region Members
		/// <summary>
		/// Instance disposed flag
		/// </summary>
		private bool disposed = false;

		private HybridDictionary parameterList = new HybridDictionary();

		private IntPtr handleSession = IntPtr.Zero;

		private IntPtr handleConnection = IntPtr.Zero;
		#endregion

		/// <summary>
		/// Turns a destination that names a directory into a full file path by appending the source
		/// file name. When isFilenameFromFTP is set the destination is local, so the directory test
		/// runs on the local disk; otherwise it runs on the server through the open connection.
		/// Example: from "in/a.txt", the destination "out/" gives "out/a.txt". The destination
		/// "out" gives "out/a.txt" only when "out" is an existing directory; otherwise "out" stays
		/// as the file name.
		/// </summary>
		private string NormalizeToFilename(string fileNameFrom, string fileNameTo, bool isFilenameFromFTP)
		{
			BRABEVIOTrace.SectionStart("FileTransferFTP NormalizeToFileName");

			string toFilenameOnly = Path.GetFileName(fileNameTo);
			// Path.GetFileName returns null only for a null argument. CopyFile and MoveFile reject
			// null and empty names before calling this.
			if (toFilenameOnly == null)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Invalid fileNameTo reference passed");
				BRABEVIOTrace.SectionEnd("FileTransferFTP NormalizeToFileName");
				return "";
			}
			BRABEVIOTrace.WriteEntry("toFilenameOnly={0}", toFilenameOnly);

			// An empty file name means the destination ends in a separator. It is taken as a
			// directory without asking the disk or the server.
			if (toFilenameOnly == string.Empty)
			{
				BRABEVIOTrace.WriteEntry("Filename not included in path");
				if(fileNameTo.EndsWith("/")|fileNameTo.EndsWith("\\"))
				{
					BRABEVIOTrace.WriteEntry("Returning {0}", fileNameTo + Path.GetFileName(fileNameFrom));
					BRABEVIOTrace.SectionEnd("FileTransferFTP NormalizeToFileName");
					return fileNameTo + Path.GetFileName(fileNameFrom);
				}
				else
				{
					BRABEVIOTrace.WriteEntry("Returning {0}", fileNameTo + "/" + Path.GetFileName(fileNameFrom));
					BRABEVIOTrace.SectionEnd("FileTransferFTP NormalizeToFileName");
					return fileNameTo + "/" + Path.GetFileName(fileNameFrom);
				}
			}
			BRABEVIOTrace.WriteEntry("Filename included in path");

			if (isFilenameFromFTP)
			{
				// A check for local directory existence is made
				if (Directory.Exists(fileNameTo))
				{
					BRABEVIOTrace.WriteEntry("LocalDirectory exists");
					// With a trailing separator the name is appended directly; without one, a
					// separator is inserted, so exactly one separator joins directory and file.
					if(fileNameTo.EndsWith("\\"))
					{
						BRABEVIOTrace.WriteEntry("Returning {0}", fileNameTo + Path.GetFileName(fileNameFrom));
						BRABEVIOTrace.SectionEnd("FileTransferFTP NormalizeToFileName");
						return fileNameTo + Path.GetFileName(fileNameFrom);
					}
					else
					{
						BRABEVIOTrace.WriteEntry("Returning {0}", fileNameTo + "/" + Path.GetFileName(fileNameFrom));
						BRABEVIOTrace.SectionEnd("FileTransferFTP NormalizeToFileName");
						return fileNameTo + "\\" + Path.GetFileName(fileNameFrom);
					}
				}
			}
			else
			{
				// A check for FTP directory existence is made
				if (Win32API.DirectoryExists(handleConnection, fileNameTo))
				{
					BRABEVIOTrace.WriteEntry("FTPDirectory exists");
					// With a trailing separator the name is appended directly; without one, a
					// separator is inserted, so exactly one separator joins directory and file.
					if(fileNameTo.EndsWith("/"))
					{
						BRABEVIOTrace.WriteEntry("Returning {0}", fileNameTo + Path.GetFileName(fileNameFrom));
						BRABEVIOTrace.SectionEnd("FileTransferFTP NormalizeToFileName");
						return fileNameTo + Path.GetFileName(fileNameFrom);
					}
					else
					{
						BRABEVIOTrace.WriteEntry("Returning {0}", fileNameTo + "/" + Path.GetFileName(fileNameFrom));
						BRABEVIOTrace.SectionEnd("FileTransferFTP NormalizeToFileName");
						return fileNameTo + "/" + Path.GetFileName(fileNameFrom);
					}
				}
			}

			BRABEVIOTrace.WriteEntry("Returning {0}", fileNameTo);
			BRABEVIOTrace.SectionEnd("FileTransferFTP NormalizeToFileName");
			return fileNameTo;
		}

		#region Utility functions

		private string GetParameterValue(string parameterName)
		{
			//Make sure the name is valid
			if (parameterName == null || parameterName.Length == 0)
				return null;

			//Create a consistent case version of the name
			string parameterNameLower = parameterName.ToLower();

			//Find the corresponding value
			foreach (DictionaryEntry def in parameterList)
			{
				// Keys are compared case-insensitively by scanning, so "servername" matches
				// "ServerName". If two keys differ only by case, the one the enumeration yields
				// first wins.
				if (def.Key.ToString().ToLower() == parameterNameLower)
					return def.Value != null ? def.Value.ToString() : null;
			}

			return null;
		}

		private bool GetParameterValueBoolean(string parameterName, bool defaultValue)
		{
			string parameterValue = GetParameterValue(parameterName);

			//Exit if we didn't find it
			if (parameterValue == null)
				return defaultValue;

			//Convert the string to a boolean
			parameterValue = parameterValue.ToLower();
			// Only "true" or "yes", in any case, give true. A present value such as "1" or "on"
			// gives false, not defaultValue. The default applies only when the parameter is absent
			// or null.
			return parameterValue == "true" || parameterValue == "yes";
		}
		#endregion

		#region IFileTransfer Members

		System.Collections.IDictionary IFileTransfer.Parameters
		{
			get
			{
				return parameterList;
			}
			set
			{
				// Because of this cast, only a HybridDictionary can be assigned. Any other
				// IDictionary throws InvalidCastException.
				parameterList = (HybridDictionary)value;
			}
		}

		#region Open/Close methods
		public void OpenConnection()
		{
			BRABEVIOTrace.SectionStart("FileTransferFTP OpenConnection");
			if (this.disposed)
			{
				BRABEVIOTrace.SectionEnd("FileTransferFTP OpenConnection");
				throw new System.Exception("Instance has been disposed");
			}

			// Validate current state
			if (handleConnection != IntPtr.Zero || handleSession != IntPtr.Zero)
			{
				// Reopening first releases the handles of the previous connection, so they are not
				// overwritten and lost.
				BRABEVIOTrace.WriteEntry("Connection opened, closing...");
				CloseConnection();
			}

			// Read parameters
			BRABEVIOTrace.WriteEntry("Getting parameter values...");

			// A missing OpenType keeps the preconfigured setting, and so does an unrecognised one.
			// Matching ignores case.
			uint openType = Win32API.INTERNET_OPEN_TYPE_PRECONFIG;
			string optionValue = GetParameterValue("OpenType");
			if (optionValue != null)
			{
				if (optionValue.ToLower() == "preconfig")
					openType = Win32API.INTERNET_OPEN_TYPE_PRECONFIG;
				else if (optionValue.ToLower() == "direct")
					openType = Win32API.INTERNET_OPEN_TYPE_DIRECT;
				else if (optionValue.ToLower() == "noautoproxy")
					openType = Win32API.INTERNET_OPEN_TYPE_PRECONFIG_WITH_NO_AUTOPROXY;
				else if (optionValue.ToLower() == "proxy")
					openType = Win32API.INTERNET_OPEN_TYPE_PROXY;
			}

			bool passive = GetParameterValueBoolean("Passive", false);
			string proxyServer = GetParameterValue("ProxyServer");
			string proxyServerBypass = GetParameterValue("ProxyServerBypass");

			string serverName = GetParameterValue("ServerName");
			// This check runs before any handle is opened, so this exception needs no cleanup.
			if (serverName == null || serverName.Length == 0)
				throw new ArgumentNullException("The server name has not been specified");

			string userId = GetParameterValue("UserId");
			string userPassword = GetParameterValue("UserPassword");

			//Connect to the FTP server
			try
			{
				// Open Internet session
				BRABEVIOTrace.WriteEntry("Opening session...");
				// The proxy strings are passed as given and may be null.
				handleSession = Win32API.InternetOpen(
					"BRABEVIO",
					openType,
					proxyServer,
					proxyServerBypass,
					0);

				if (handleSession == IntPtr.Zero)
				{
					BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Unable to open Internet session: {0}", Win32API.GetLastErrorMessage());
					BRABEVIOTrace.SectionEnd("FileTransferFTP OpenConnection");
					throw new System.Exception("Unable to open Internet session: " + Win32API.GetLastErrorMessage());
				}

				// Build FTP flags, "passive mode" is optional
				uint ftpFlags = 0;
				if (passive)
					ftpFlags |= Win32API.INTERNET_FLAG_PASSIVE;

				// Open a connection to the proper FTP server
				BRABEVIOTrace.WriteEntry("Opening connection...");
				// The port is always the FTP default of 21; no parameter changes it. Passive mode
				// is the only connection flag that can be set.
				handleConnection = Win32API.InternetConnect(
					handleSession,
					serverName,
					Win32API.INTERNET_DEFAULT_FTP_PORT,
					userId,
					userPassword,
					Win32API.INTERNET_SERVICE_FTP,
					ftpFlags,
					0);
				// Logs the server's reply text, such as its greeting, even when the connect
				// succeeds.
				BRABEVIOTrace.WriteEntry("Connect server response: {0}", Win32API.GetLastInternetMessage());

				if (handleConnection == IntPtr.Zero)
				{
					BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Unable to open Internet connection: {0}", Win32API.GetLastInternetMessage());
					BRABEVIOTrace.SectionEnd("FileTransferFTP OpenConnection");
					throw new System.Exception("Unable to open Internet connection: " + Win32API.GetLastInternetMessage());
				}
			}
			catch (Exception e)
			{
				// Releases whichever handle was already opened before the exception leaves. For
				// example, the session is released when the connect fails.
				CloseConnection();
				BRABEVIOTrace.SectionEnd("FileTransferFTP OpenConnection");
				throw e;
			}
		}

		public void CloseConnection()
		{
			// Each handle is zeroed after closing. A repeated call does nothing, and later
			// operations see the connection as not opened.
			BRABEVIOTrace.SectionStart("FileTransferFTP CloseConnection");

			//Close the connection if it was open, before the session it belongs to
			if (handleConnection != IntPtr.Zero)
			{
				BRABEVIOTrace.WriteEntry("Closing connection handle");
				Win32API.InternetCloseHandle(handleConnection);
				handleConnection = IntPtr.Zero;
			}

			//Close the sesion if it was open
			if (handleSession != IntPtr.Zero)
			{
				BRABEVIOTrace.WriteEntry("Closing session handle");
				Win32API.InternetCloseHandle(handleSession);
				handleSession = IntPtr.Zero;
			}
			BRABEVIOTrace.SectionEnd("FileTransferFTP CloseConnection");
		}
		#endregion

		public void CopyFile(string filenameFrom, string filenameTo, bool overwrite)
		{
			BRABEVIOTrace.SectionStart("FileTransferFTP CopyFile");

			//Make sure we are open for business
			if (handleConnection == IntPtr.Zero)
			{
				// Every operation requires OpenConnection first. After Dispose the handle is zero,
				// so calls end here.
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The connection has not been opened");
				BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
				throw new System.ArgumentException("The connection has not been opened");
			}

			//Make sure we have file paths
			if (filenameFrom == null || filenameFrom.Length == 0)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The filenameFrom parameter was not specified");
				BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
				throw new System.ArgumentException("The filenameFrom parameter was not specified");
			}
			if (filenameTo == null || filenameTo.Length == 0)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The filenameTo parameter was not specified");
				BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
				throw new System.ArgumentException("The filenameTo parameter was not specified");
			}

			// Determine if the source and destination are FTP references
			bool sourceIsFTP = true;
			if (filenameFrom.ToLower().StartsWith("file://"))
				sourceIsFTP = false;

			else if (filenameFrom.IndexOfAny(new char[] { '\\' }) >= 0)
				sourceIsFTP = false;

			bool destinationIsFTP = true;
			if (filenameTo.ToLower().StartsWith("file://"))
				destinationIsFTP = false;
			else if (filenameTo.IndexOfAny(new char[] { '\\' }) >= 0)
				destinationIsFTP = false;

			// At least one side must be local, because the transfer is always a Put from disk or a
			// Get to disk.
			if (sourceIsFTP == true && destinationIsFTP == true)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The From and To files cannot both be FTP references");
				BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
				throw new System.ArgumentException("The From and To files cannot both be FTP references");
			}

			// Strip off any "file://" or "ftp://" stuff added
			if (filenameFrom.ToLower().StartsWith("file://"))
				filenameFrom = filenameFrom.Substring("file://".Length);
			else if (filenameFrom.ToLower().StartsWith("ftp://"))
				filenameFrom = filenameFrom.Substring("ftp://".Length);

			if (filenameTo.ToLower().StartsWith("file://"))
				filenameTo = filenameTo.Substring("file://".Length);
			else if (filenameTo.ToLower().StartsWith("ftp://"))
				filenameTo = filenameTo.Substring("ftp://".Length);

			// Normalize the filenameTo
			string filenameToNormalized = this.NormalizeToFilename(filenameFrom, filenameTo, sourceIsFTP);
			BRABEVIOTrace.WriteEntry("filenameFrom=         '{0}'", filenameFrom);
			BRABEVIOTrace.WriteEntry("filenameTo=           '{0}'", filenameTo);
			BRABEVIOTrace.WriteEntry("filenameToNormalized= '{0}'", filenameToNormalized);
			BRABEVIOTrace.WriteEntry("overwrite=            {0}", overwrite);

			//Pre-checks & cleanup
			if (overwrite)
			{
				//If the destination is local and exists, delete it
				if (destinationIsFTP == false && File.Exists(filenameToNormalized))
				{
					// The old destination is removed before the transfer starts. If the transfer
					// then fails, nothing replaces it.
					BRABEVIOTrace.WriteEntry("{0} already exists, deleting...", filenameToNormalized);
					File.Delete(filenameToNormalized);
				}
			}
			else
			{
				//We can't overwrite. Make sure the destination doesn't exist
				if (destinationIsFTP)
				{
					// Existence is probed by opening the remote file for reading, always in binary
					// mode. Any failure to open, whatever the cause, counts as "not present". The
					// probe handle is closed before the exception is thrown, so no handle stays
					// open.
					try
					{
						//The destination is FTP, try to open it to see if it already exists
						IntPtr hFindFile = Win32API.FtpOpenFile(handleConnection, filenameToNormalized, Win32API.GENERIC_READ, Win32API.FTP_TRANSFER_TYPE_BINARY, 0);
						if (hFindFile != IntPtr.Zero)
						{
							// Found it already, and it can't be overwritten?
							Win32API.InternetCloseHandle(hFindFile);
							BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Destination file '{0}' already exists", filenameToNormalized);
							BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
							throw new System.ArgumentException("Destination file '" + filenameToNormalized + "' already exists.");
						}
					}
					catch (Exception e)
					{
						// This catch also receives the ArgumentException thrown just above. It is
						// traced and rethrown.
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "{0}", e.Message);
						//Throw the "Already exists" exception if that's what happened
						BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
						throw e;
					}
				}
				else
				{
					//The destination is local, check if it exists
					if (File.Exists(filenameToNormalized))
					{
						BRABEVIOTrace.WriteEntry("{0} already exists, cannot overwrite...", filenameToNormalized);
						BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
						throw new System.ArgumentException("File '" + filenameToNormalized + "' already exists and cannot be overwritten");
					}
				}
			}

			//A bZealous attempt is made to copy the file...
			try
			{
				//Determine transfer type
				uint ftpTransferType = Win32API.FTP_TRANSFER_TYPE_BINARY;
				// A TransferType of "ascii", in any case, selects ASCII mode. Any other value, or
				// none, gives binary.
				string optionValue = GetParameterValue("TransferType");
				if (optionValue != null && optionValue.ToLower() == "ascii")
					ftpTransferType = Win32API.FTP_TRANSFER_TYPE_ASCII;
				else
					ftpTransferType = Win32API.FTP_TRANSFER_TYPE_BINARY;

				//Send or receive the file
				if (destinationIsFTP)
				{
					//Put
					BRABEVIOTrace.WriteEntry("Issuing FtpPutFile, from:{0}, to:{1}, overwrite:{2}", filenameFrom, filenameToNormalized, overwrite);
					if (Win32API.FtpPutFile(handleConnection, filenameFrom, filenameToNormalized, ftpTransferType, 0) == false)
					{
						// The system error is read first, straight after the failing call.
						// Marshal.GetLastWin32Error holds the code of the most recent P/Invoke
						// declared with SetLastError.
						string message = Win32API.GetLastErrorMessage();
						string internetMessage = Win32API.GetLastInternetMessage();
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Put failed(1): {0}", message);
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Put failed(2): {0}", internetMessage);
						BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
						throw new System.Exception("FTP Put failed: " + message + "\n" + internetMessage);
					}
				}
				else
				{
					//Get
					BRABEVIOTrace.WriteEntry("Issuing FtpGetFile, from:{0}, to:{1}, overwrite:{2}", filenameFrom, filenameToNormalized, overwrite);
					// fFailIfExists is passed as !overwrite. Without overwrite, the Get refuses to
					// replace a local file that appeared after the File.Exists check above.
					if (Win32API.FtpGetFile(handleConnection, filenameFrom, filenameToNormalized, !overwrite, Win32API.FILE_ATTRIBUTE_NORMAL, ftpTransferType, 0) == false)
					{
						string message = Win32API.GetLastErrorMessage();
						string internetMessage = Win32API.GetLastInternetMessage();
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Get failed(1): {0}", message);
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Get failed(2): {0}", internetMessage);
						BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
						throw new System.Exception("FTP Get failed: " + message + "\n" + internetMessage);
					}
				}
			}
			catch (Exception e)
			{
				BRABEVIOTrace.WriteEntry("Ftp Transfer exception: {0}", e.Message);
				BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
				throw e;
			}
			BRABEVIOTrace.SectionEnd("FileTransferFTP CopyFile");
		}

		public void DeleteFile(String filename)
		{
			BRABEVIOTrace.SectionStart("FileTransferFTP DeleteFile");
			BRABEVIOTrace.WriteEntry("Filename='{0}'", filename);

			//Make sure we are open for business
			if (handleConnection == IntPtr.Zero)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The connection has not been opened");
				BRABEVIOTrace.SectionEnd("FileTransferFTP DeleteFile");
				throw new System.ArgumentException("The connection has not been opened");
			}

			//Make sure we have file paths
			if (filename == null || filename.Length == 0)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The filename parameter was not specified");
				BRABEVIOTrace.SectionEnd("FileTransferFTP DeleteFile");
				throw new System.ArgumentException("The filename parameter was not specified");
			}

			//Make sure it's an FTP file (ie no slashes, no "file" prefix)
			if (filename.ToLower().StartsWith("file://") == true ||
				 filename.IndexOfAny(new char[] { ':', '\\' }) >= 0)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The filename should be a FTP file");
				BRABEVIOTrace.SectionEnd("FileTransferFTP DeleteFile");
				throw new System.ArgumentException("TThe filename should be a FTP file");
			}

			//Strip off any "file" prefix
			if (filename.ToLower().StartsWith("file://") == true)
			{
				filename = filename.Substring("file://".Length);
				BRABEVIOTrace.WriteEntry("Modified filename='{0}'", filename);
			}

			// Delete it
			if (Win32API.FtpDeleteFile(handleConnection, filename) == false)
			{
				string internetMessage = Win32API.GetLastInternetMessage();
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The file could not be deleted: {0}", internetMessage);
				BRABEVIOTrace.SectionEnd("FileTransferFTP DeleteFile");
				throw new System.Exception("Unable to delete file: " + internetMessage);
			}

			BRABEVIOTrace.SectionEnd("FileTransferFTP DeleteFile");
		}

		/// <summary>
		/// filenameFrom  Source file path and name, may be normal or FTP format
		/// filenameTo    Destination file path and name, may be a directory
		/// overwrite     Enable to force overwrite (if destination already exists)
		/// </summary>
		public void MoveFile(string filenameFrom, string filenameTo, bool overwrite)
		{
			BRABEVIOTrace.SectionStart("FileTransferFTP MoveFile");

			//Make sure we are open for business
			if (handleConnection == IntPtr.Zero)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The connection has not been opened");
				BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
				throw new System.ArgumentException("The connection has not been opened");
			}

			//In addition to everything else, internet Move requires these
			if (filenameFrom == null || filenameFrom.Length == 0)
				throw new System.ArgumentException("The filenameFrom parameter was not specified.");
			if (filenameTo == null || filenameTo.Length == 0)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The filenameFrom parameter was not specified");
				BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
				throw new System.ArgumentException("The filenameTo parameter was not specified");
			}

			// Determine if the source and destination are FTP references
			bool sourceIsFTP = true;
			if (filenameFrom.ToLower().StartsWith("file://"))
				sourceIsFTP = false;

			else if (filenameFrom.IndexOfAny(new char[] { '\\' }) >= 0)
				sourceIsFTP = false;

			bool destinationIsFTP = true;
			if (filenameTo.ToLower().StartsWith("file://"))
				destinationIsFTP = false;
			else if (filenameTo.IndexOfAny(new char[] { '\\' }) >= 0)
				destinationIsFTP = false;

			if (sourceIsFTP == true && destinationIsFTP == true)
			{
				BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The From and To files cannot both be FTP references");
				BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
				throw new System.ArgumentException("The From and To files cannot both be FTP references");
			}

			// Strip off any "file://" or "ftp://" stuff added
			if (filenameFrom.ToLower().StartsWith("file://"))
				filenameFrom = filenameFrom.Substring("file://".Length);
			else if (filenameFrom.ToLower().StartsWith("ftp://"))
				filenameFrom = filenameFrom.Substring("ftp://".Length);

			if (filenameTo.ToLower().StartsWith("file://"))
				filenameTo = filenameTo.Substring("file://".Length);
			else if (filenameTo.ToLower().StartsWith("ftp://"))
				filenameTo = filenameTo.Substring("ftp://".Length);

			// Normalize the filenameTo
			string filenameToNormalized = this.NormalizeToFilename(filenameFrom, filenameTo, sourceIsFTP);
			BRABEVIOTrace.WriteEntry("filenameFrom=         '{0}'", filenameFrom);
			BRABEVIOTrace.WriteEntry("filenameTo=           '{0}'", filenameTo);
			BRABEVIOTrace.WriteEntry("filenameToNormalized= '{0}'", filenameToNormalized);
			BRABEVIOTrace.WriteEntry("overwrite=            {0}", overwrite);

			//First off, the source file needs to be present
			if (sourceIsFTP)
			{
				// The source is checked before the overwrite deletion below. A missing source
				// therefore leaves an existing destination untouched, even when overwrite is set.
				try
				{
					//The source is FTP, so issue an internet request. If it succeeds, the file must exist
					IntPtr hFile = Win32API.FtpOpenFile(handleConnection, filenameFrom, Win32API.GENERIC_READ, Win32API.FTP_TRANSFER_TYPE_BINARY, 0);
					if (hFile == IntPtr.Zero)
					{
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Source file '{0}' does not exist", filenameFrom);
						BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
						throw new System.ArgumentException("Source file '" + filenameFrom + "' does not exist");
					}
					Win32API.InternetCloseHandle(hFile);
				}
				catch (Exception e)
				{
					BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP file existence check failed: {0}", e.Message);
					BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
					throw e;
				}
			}
			else
			{
				//The source is local, simply use File.Exists
				if (!File.Exists(filenameFrom))
				{
					BRABEVIOTrace.WriteEntry(TraceLevel.Error, "The filename from parameter '" + filenameFrom + "' was not specified or does not exist");
					BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
					throw new System.ArgumentException("The filename from parameter '" + filenameFrom + "' was not specified or does not exist");
				}
			}

			//Pre-checks & cleanup
			if (overwrite)
			{
				//If the destination is local and exists, delete it
				if (destinationIsFTP == false && File.Exists(filenameToNormalized))
				{
					// The old destination is removed before the transfer starts. If the transfer
					// then fails, nothing replaces it.
					BRABEVIOTrace.WriteEntry("{0} already exists, deleting...", filenameToNormalized);
					File.Delete(filenameToNormalized);
				}
			}
			else
			{
				//We can't overwrite. Make sure the destination doesn't exist
				if (destinationIsFTP)
				{
					// Existence is probed by opening the remote file for reading, always in binary
					// mode. Any failure to open, whatever the cause, counts as "not present". The
					// probe handle is closed before the exception is thrown, so no handle stays
					// open.
					try
					{
						//The destination is FTP, try to open it to see if it already exists
						IntPtr hFindFile = Win32API.FtpOpenFile(handleConnection, filenameToNormalized, Win32API.GENERIC_READ, Win32API.FTP_TRANSFER_TYPE_BINARY, 0);
						if (hFindFile != IntPtr.Zero)
						{
							// Found it already, and it can't be overwritten?
							Win32API.InternetCloseHandle(hFindFile);
							BRABEVIOTrace.WriteEntry(TraceLevel.Error, "Destination file '{0}' already exists", filenameToNormalized);
							BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
							throw new System.ArgumentException("Destination file '" + filenameToNormalized + "' already exists.");
						}
					}
					catch (Exception e)
					{
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "{0}", e.Message);
						//Throw the "Already exists" exception if that's what happened
						BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
						throw e;
					}
				}
				else
				{
					//The destination is local, check if it exists
					if (File.Exists(filenameToNormalized))
					{
						BRABEVIOTrace.WriteEntry("{0} already exists, cannot overwrite...", filenameToNormalized);
						BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
						throw new System.ArgumentException("File '" + filenameToNormalized + "' already exists and cannot be overwritten");
					}
				}
			}

			//A bZealous attempt is made to move the file...
			//To make the move safe, the file is copied, then the original is deleted, if all goes well
			try
			{
				//Determine transfer type
				uint ftpTransferType = Win32API.FTP_TRANSFER_TYPE_BINARY;
				// A TransferType of "ascii", in any case, selects ASCII mode. Any other value, or
				// none, gives binary.
				string optionValue = GetParameterValue("TransferType");
				if (optionValue != null && optionValue.ToLower() == "ascii")
					ftpTransferType = Win32API.FTP_TRANSFER_TYPE_ASCII;
				else
					ftpTransferType = Win32API.FTP_TRANSFER_TYPE_BINARY;

				//Send or receive the file
				if (destinationIsFTP)
				{
					//Put
					BRABEVIOTrace.WriteEntry("Issuing FtpPutFile, from:{0}, to:{1}, overwrite:{2}", filenameFrom, filenameToNormalized, overwrite);
					if (Win32API.FtpPutFile(handleConnection, filenameFrom, filenameToNormalized, ftpTransferType, 0) == false)
					{
						string message = Win32API.GetLastErrorMessage();
						string internetMessage = Win32API.GetLastInternetMessage();
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Put failed(1): {0}", message);
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Put failed(2): {0}", internetMessage);
						BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
						throw new System.Exception("FTP Put failed: " + message + "\n" + internetMessage);
					}
				}
				else
				{
					//Get
					BRABEVIOTrace.WriteEntry("Issuing FtpGetFile, from:{0}, to:{1}, overwrite:{2}", filenameFrom, filenameToNormalized, overwrite);
					// fFailIfExists is passed as !overwrite. Without overwrite, the Get refuses to
					// replace a local file that appeared after the File.Exists check above.
					if (Win32API.FtpGetFile(handleConnection, filenameFrom, filenameToNormalized, !overwrite, Win32API.FILE_ATTRIBUTE_NORMAL, ftpTransferType, 0) == false)
					{
						string message = Win32API.GetLastErrorMessage();
						string internetMessage = Win32API.GetLastInternetMessage();
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Get failed(1): {0}", message);
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Get failed(2): {0}", internetMessage);
						BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
						throw new System.Exception("FTP Get failed: " + message + "\n" + internetMessage);
					}
				}
			}
			catch (Exception e)
			{
				BRABEVIOTrace.WriteEntry("Transfer exception: {0}", e.Message);
				BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
				throw e;
			}

			//Where there's a move there must be a delete - bang! we're outa here
			//Do this in a separate try block so we know if the transfer failed or the delete failed
			try
			{
				//Delete the source file
				if (sourceIsFTP)
				{
					//Delete on FTP
					if (Win32API.FtpDeleteFile(handleConnection, filenameFrom) == false)
					{
						// A failed remote delete fails the move: the source is still on the server
						// beside the new copy. The catch below ends the trace section.
						string message = Win32API.GetLastErrorMessage();
						string internetMessage = Win32API.GetLastInternetMessage();
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Delete failed(1): {0}", message);
						BRABEVIOTrace.WriteEntry(TraceLevel.Error, "FTP Delete failed(2): {0}", internetMessage);
						throw new System.Exception("FTP Delete failed: " + message + "\n" + internetMessage);
					}
				}
				else
				{
					//Delete local files
					File.Delete(filenameFrom);
				}
			}
			catch (Exception e)
			{
				// This is reached only after the transfer succeeded. A failed local File.Delete or
				// FTP delete surfaces here while the destination copy already exists.
				BRABEVIOTrace.WriteEntry("Delete exception: {0}", e.Message);
				BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
				throw e;
			}
			BRABEVIOTrace.SectionEnd("FileTransferFTP MoveFile");
		}
		#endregion

		#region IDisposable Members

		#region Public methods
		/// <summary>
		/// Releases the connection held by this instance
		/// </summary>
		public void Dispose()
		{
			//Perform actual cleanup
			Dispose(true);

			// Take this object off the Finalization queue
			// and prevent finalization code from executing a second time
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Private methods
		/// <summary>
		/// The disposed flag is set on every call. The connection is closed only for an explicit
		/// Dispose, and afterwards OpenConnection throws.
		/// </summary>
		private void Dispose(bool disposing)
		{
			//Only do cleanup once
			if (! this.disposed)
			{
				//Specifically we are explicitly being disposed, not finalized by the GC
				if (disposing)
				{
					//Generically release resources by closing them
					CloseConnection();
				}
			}

			//Don't let this happen more than once
			this.disposed = true;
		}
		#endregion
		#endregion

		#region Win32 API embedded access
		private sealed class Win32API
		{
			#region  Windows native methods and flags

			public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
			public const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
			public const uint FTP_TRANSFER_TYPE_ASCII = 0x00000001;
			public const uint FTP_TRANSFER_TYPE_BINARY = 0x00000002;
			public const uint GENERIC_READ = 0x80000000;
			public const uint INTERNET_OPEN_TYPE_PRECONFIG = 0; // use registry configuration
			public const uint INTERNET_OPEN_TYPE_DIRECT = 1; // direct to net
			public const uint INTERNET_OPEN_TYPE_PRECONFIG_WITH_NO_AUTOPROXY = 2; // default browser configuration
			public const uint INTERNET_OPEN_TYPE_PROXY = 3; // via named proxy
			public const uint INTERNET_SERVICE_FTP = 1;
			public const uint INTERNET_SERVICE_GOPHER = 2;
			public const uint INTERNET_SERVICE_HTTP = 3;
			public const uint INTERNET_DEFAULT_FTP_PORT = 21;      // default for FTP servers
			public const uint INTERNET_DEFAULT_GOPHER_PORT = 70;   //    "     "  gopher   "
			public const uint INTERNET_DEFAULT_HTTP_PORT = 80; //    "     "  HTTP     "
			public const uint INTERNET_DEFAULT_HTTPS_PORT = 443;   //    "     "  HTTPS    "
			public const uint INTERNET_DEFAULT_SOCKS_PORT = 1080;  // default for SOCKS firewall servers.
			public const uint INTERNET_INVALID_PORT_NUMBER = 0; // uses the protocol defined default
			public const uint INTERNET_FLAG_PASSIVE = 0x08000000; // used for FTP connections

			/// <summary>
			/// CharSet.Auto selects the Unicode entry points on current Windows. SetLastError lets
			/// GetLastErrorMessage read the failure code after these calls.
			/// </summary>
			[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FtpDeleteFile")]
			public static extern bool FtpDeleteFile(IntPtr hConnect, string lpszFileName);

			[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FtpGetCurrentDirectory")]
			public static extern bool FtpGetCurrentDirectory(IntPtr hConnect, StringBuilder lpszCurrentDirectory, ref uint lpdwCurrentDirectory);

			[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FtpGetFile")]
			public static extern bool FtpGetFile(IntPtr hConnect, string lpszRemoteFile, string lpszNewFile, bool fFailIfExists, uint dwFlagsAndAttributes, uint dwFlags, uint dwContext);

			[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FtpOpenFile")]
			public static extern IntPtr FtpOpenFile(IntPtr hConnect, string lpszFileName, uint dwAccess, uint dwFlags, uint dwContext);

			[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FtpPutFile")]
			public static extern bool FtpPutFile(IntPtr hConnect, string lpszLocalFile, string lpszNewRemoteFile, uint dwFlags, uint dwContext);

			[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FtpSetCurrentDirectory")]
			public static extern bool FtpSetCurrentDirectory(IntPtr hConnect, string lpszDirectory);

			/// <summary>
			/// Declared without SetLastError, so this call leaves the saved error code of the
			/// previous call in place.
			/// </summary>
			[DllImport("wininet.dll", CharSet = CharSet.Auto, EntryPoint = "InternetCloseHandle")]
			public static extern bool InternetCloseHandle(IntPtr hInternet);

			[DllImport("wininet.dll", CharSet = CharSet.Auto, EntryPoint = "InternetGetConnectedState")]
			public static extern bool InternetGetConnectedState(ref uint lpdwFlags, uint dwReserved);

			[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "InternetConnect")]
			public static extern IntPtr InternetConnect(
				   IntPtr hInternet,
				   string lpszServerName,
				   uint nServerPort,
				   string lpszUsername,
				   string lpszPassword,
				   uint dwService,
				   uint dwFlags,
				   uint dwContext);

			/// <summary>
			/// Declared without SetLastError, so this call leaves the saved error code of the
			/// previous call in place.
			/// </summary>
			[DllImport("wininet.dll", CharSet = CharSet.Auto, EntryPoint = "InternetGetLastResponseInfo")]
			public static extern bool InternetGetLastResponseInfo(out int lpdwError, StringBuilder lpszBuffer, ref int lpdwBufferLength);

			[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "InternetOpen")]
			public static extern IntPtr InternetOpen(
				   string lpszAgent,
				   uint dwAccessType,
				   string lpszProxyName,
				   string lpszProxyBypass,
				   uint dwFlags);

			[DllImport("Kernel32", CharSet = CharSet.Auto, EntryPoint = "FormatMessage")]
			public static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId, StringBuilder buffer, int size, IntPtr arguments);
			#endregion

			#region Private methods
			// This checks if a directory exists on the connected FTP server. The
			// technique is to remember the current working directory using
			// FtpGetCurrentDirectory, then try FtpSetCurrentDirectory for the requested
			// directory, and if it succeeds, revert back to the remembered directory.
			public static bool DirectoryExists(IntPtr hConnection, string directoryName)
			{
				// Variable sized buffer in case the directory name is longer
				// than MAX_PATH
				StringBuilder sbCurrentDirectory = new StringBuilder(2048);
				// The length goes in as the buffer capacity in characters, and the call updates
				// it.
				uint sbCurrentDirectoryCharLen = (uint) sbCurrentDirectory.Capacity;

				// The server's current directory is restored after a successful change, so later
				// relative paths resolve as before. The result of the restore is not checked. If
				// the current directory cannot be read, the answer is false, and
				// NormalizeToFilename then treats the name as a file.
				BRABEVIOTrace.SectionStart("FileTransferFTP DirectoryExists");
				BRABEVIOTrace.WriteEntry("Directory name ='{0}'", directoryName);

				// Retrieve the FTP server's current working directory, then issue
				// a command to change it. If the first FTP API call fails, assume
				// that the directory doesn't exist.
				if (FtpGetCurrentDirectory(hConnection, sbCurrentDirectory, ref sbCurrentDirectoryCharLen))
				{
					BRABEVIOTrace.WriteEntry("FtpGetCurrentDirectory successful");

					// Current directory successfully returned, now try to
					// change to the requested directory.
					if (FtpSetCurrentDirectory(hConnection, directoryName))
					{
						BRABEVIOTrace.WriteEntry("FtpSetCurrentDirectory successful");

						// Worked OK (the directory exists), so change back
						// to the current working directory before we did
						// into this
						FtpSetCurrentDirectory(hConnection, sbCurrentDirectory.ToString());

						BRABEVIOTrace.WriteEntry("directory exists");
						BRABEVIOTrace.SectionEnd("FileTransferFTP DirectoryExists");
						return true;
					}

					BRABEVIOTrace.WriteEntry("directory does not exist");
					BRABEVIOTrace.SectionEnd("FileTransferFTP DirectoryExists");
					return false;
				}

				BRABEVIOTrace.WriteEntry("FtpGetCurrentDirectory failed: " + GetLastInternetMessage());
				BRABEVIOTrace.SectionEnd("FileTransferFTP DirectoryExists");
				return false;
			}

			// Retrieve the system message for the given error code
			public static string MessageFromRC(int rc)
			{
				// A message id with no system text leaves the buffer empty, and the fixed fallback
				// text is returned instead.
				StringBuilder buffer = new StringBuilder(1024);
				FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, rc, 0, buffer, buffer.Capacity, IntPtr.Zero);
				if (buffer.Length == 0)
				{
					return "No system message available.";
				}

				return buffer.ToString();
			}

			// Retrieve the last error from the most recent function
			public static string GetLastErrorMessage()
			{
				StringBuilder buffer = new StringBuilder(1024);
				// This reads the code saved from the latest P/Invoke declared with SetLastError.
				// Calls declared without it do not change that code.
				FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, Marshal.GetLastWin32Error(), 0, buffer, buffer.Capacity, IntPtr.Zero);
				if (buffer.Length == 0)
				{
					return "No system message available.";
				}

				return buffer.ToString();
			}

			// Retrieve the last error from the most recent Internet function
			public static string GetLastInternetMessage()
			{
				// Returns the server's last response text, such as an FTP reply line, or an empty
				// string. The result of the call is not checked. The 8192-character buffer bounds
				// the text.
				StringBuilder buffer = new StringBuilder(8192);
				int bufferLength = buffer.Capacity;
				int serverRC = 0;

				InternetGetLastResponseInfo(out serverRC, buffer, ref bufferLength);
				return buffer.ToString();
			}
			#endregion
		}
		#endregion
	}
}
