using System;
using System.IO;

namespace BRABEVIO.Process.StepRunners
{
	/// <summary>
	/// Class defining the properties of a server folder.
	/// </summary>
	public class ServerFolder
	{

		#region Private variable declarations

		private string folderNameProcess = null;
		private string folderNameServer = null;
		private string[] folderFileNames = null;
		
		#endregion

		#region Constructor methods

		/// <summary>
		/// Default constructor
		/// </summary>
		public ServerFolder()
		{

		}

		/// <summary>
		/// Constructor to take the process folder name and server
		/// subfolder name.
		/// </summary>
		/// <param name="folderNameProcess">Process folder name.</param>
		/// <param name="folderNameServer">Server folder name.</param>
		public ServerFolder(string folderNameProcess,string folderNameServer)
		{
			// Constructing the object scans the folder immediately, so it throws if either name is
			// null or the folder cannot be read.
			this.folderNameProcess = folderNameProcess;
			this.folderNameServer = folderNameServer;

			//Now.. scan folder and retreive files in the folder. This will keep track
			//of current file list.
			Refresh();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Process folder name.
		/// </summary>
		public string ProcessFolderName
		{
			get{return folderNameProcess;}
			set{folderNameProcess = value;}
		}

		/// <summary>
		/// Server subfolder name.
		/// </summary>
		public string ServerFolderName
		{
			get{return folderNameServer;}
			set{folderNameServer = value;}
		}

		/// <summary>
		/// Filenames in the server subfolder.
		/// </summary>
		public string[] FolderFilenames
		{
			get{return folderFileNames;}
		}


		#endregion

		#region Public methods

		/// <summary>
		/// Re-built the file list for the server subfolder.
		/// </summary>
		public void Refresh()
		{
			if(folderNameProcess == null || folderNameServer == null)
			{
				//Can't figure out how to get the file names
				throw new DirectoryNotFoundException("No process folder name was specified.");
			}

			try
			{
				DirectoryInfo serverDI = new DirectoryInfo(Path.Combine(folderNameProcess,folderNameServer));

				//Retrieve folder information 
				FileInfo[] fileInfoArray = serverDI.GetFiles();
				// For an empty folder FolderFilenames is null.
				folderFileNames = null;
				if(fileInfoArray != null && fileInfoArray.Length > 0)
				{
					folderFileNames = new string[fileInfoArray.Length];
					for(int i = 0; i < fileInfoArray.Length;i++)
					{
						// Only bare file names are stored, so callers must combine them with the
						// process and server folder names to get a full path.
						folderFileNames[i] = fileInfoArray[i].Name;
					}
				}
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}

		#endregion
	}
}
