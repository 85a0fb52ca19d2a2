using System;
using System.IO;
using System.Collections;

namespace BRABEVIO.Process.StepRunners
{
	/// <summary>
	/// A type that contains information about and the set of files in a folder on the BRABEVIO Process Service file server.
	/// </summary>
	public class ServerFolder
	{
		/// <summary>
		/// The fully-qualified name of the Folder on BRABEVIO Process Service machine
		/// </summary>
		private string folderNameProcess = null;
		/// <summary>
		/// The name of the folder on the file server
		/// </summary>
		private string folderNameServer = null;

		/// <summary>
		/// A list of the files in the folder
		/// </summary>
		private string[] folderFileNames = null;

		/// <summary>
		/// Default public constructor
		/// </summary>
		public ServerFolder()
		{}

		/// <summary>
		/// Constructor used to open a folder and store information about it
		/// </summary>
		/// <param name="folderNameProcess">Name of the BRABEVIO Process Service machine</param>
		/// <param name="folderNameServer">Fully qualified name of the file server</param>
		public ServerFolder(string folderNameProcess, string folderNameServer)
		{
			this.folderNameProcess = folderNameProcess;
			this.folderNameServer = folderNameServer;
			// The folder is read here, so this constructor throws if the folder is missing or
			// cannot be read.
			this.Refresh();
		}

		/// <summary>
		/// The fully-qualified name of the Process Service Folder.
		/// </summary>
		public string ProcessFolderName
		{
			get { return folderNameProcess; }
			set { this.folderNameProcess = value; }
		}

		/// <summary>
		/// The fully-qualified name of the Server Folder.
		/// </summary>
		public string ServerFolderName
		{
			get { return folderNameServer; }
			set { this.folderNameServer = value; }
		}

		/// <summary>
		/// Gets an array of the names of the files in this folder.
		/// </summary>
		public string[] FolderFilenames
		{
			get { return folderFileNames; }
		}

		/// <summary>
		/// Refreshes the information stored about the folder.
		/// </summary>
		public void Refresh()
		{
			// Both names are needed because the folder path is built from the two of them.
			if (this.folderNameProcess == null || this.folderNameServer == null)
			{
				throw new DirectoryNotFoundException("No process folder name was specified.");
			}

			// set up a directory object for this folder
			try
			{
				// When folderNameServer is an absolute path, Path.Combine returns it unchanged and
				// ignores folderNameProcess.
				DirectoryInfo dir = new DirectoryInfo(Path.Combine(this.folderNameProcess, this.folderNameServer));

				// get all files from this folder and populate array of names
				FileInfo[] files = dir.GetFiles();
				// When the folder holds no files, FolderFilenames is null.
				this.folderFileNames = null;
				if (files != null && files.Length > 0)
				{
					this.folderFileNames = new string[files.Length];

					for (int i=0; i < files.Length; i++)
					{
						// Only plain file names are stored, so callers must combine them with both
						// folder names to reach the files.
						this.folderFileNames[i] = files[i].Name;
					}
				}
			}
			catch (Exception fex)
			{
				throw fex;
			}
		}
	}

	/// <summary>
	/// A type that is a collection of BRABEVIO.Process.StepRunners.ServerFolder.
	/// </summary>
	public class ServerFolderCollection : CollectionBase
	{
		/// <summary>
		/// Default public constructor
		/// </summary>
		public ServerFolderCollection()
		{}

		/// <summary>
		/// Constructor used to open server folders and populate the collection
		/// </summary>
		/// <param name="folderName">Name of the server folder</param>
		public ServerFolderCollection(string folderName)
		{
			this.Refresh(folderName);
		}

		/// <summary>
		/// Index in to the collection
		/// </summary>
		public ServerFolder Item(int Index)
		{
			return (ServerFolder)List[Index];
		}

		/// <summary>
		/// Add a ServerFolder to the collection
		/// </summary>
		public void Add(ServerFolder cp)
		{
			List.Add(cp);
		}

		/// <summary>
		/// Remove a ServerFolder from the collection
		/// </summary>
		public void Remove(int index)
		{
			List.RemoveAt(index);
		}

		/// <summary>
		/// Refresh the list of folders contained in the collection
		/// </summary>
		public void Refresh(string folderNameProcess)
		{
			// The collection is rebuilt from the subfolders on disk.
			this.Clear();
			DirectoryInfo dir = new DirectoryInfo(folderNameProcess);

			ServerFolder sf;
			foreach (DirectoryInfo info in dir.GetDirectories())
			{
				try
				{
					// Each immediate subfolder of the process folder becomes one ServerFolder, and
					// its path is rebuilt from the parent path and the subfolder name.
					sf = new ServerFolder(folderNameProcess, info.Name);
					this.Add(sf);
				}
				catch (Exception )
				{}
			}
		}
	}
}
