using System;
using System.Collections;

using System.IO;
using BRABEVIO.ProcessCommon.Trace;
using BRABEVIO.Process.Interfaces;

namespace BRABEVIO.Process.StepRunners
{
    /// <summary>
    /// This is a collection class containing the server folders.
    /// Use this to receive all the folders in a specific folder
    /// </summary>
    public class ServerFolderCollection : CollectionBase
	{
		public ServerFolderCollection()
        {
        }
        public ServerFolderCollection(String folderName)
        {
            Refresh(folderName);
        }

		/// <summary>
		/// Retrieve serverFolder at position Index
		/// </summary>
        public ServerFolder Item(int Index)
        {
            return (ServerFolder)List[Index];
        }

        public void Add (ServerFolder cp)
		{
			List.Add(cp);
		}

		public void Remove(int index) 
		{
			List.RemoveAt(index);
		}

        // Go and find the servers folder for a particular process
        public void Refresh(String folderNameProcess)
        {
            // A missing folder makes GetDirectories throw outside the try, so the exception
            // reaches the caller.
            DirectoryInfo d = new DirectoryInfo(folderNameProcess);
            // The collection is rebuilt from the subfolders on disk.
            this.Clear();
            //Each folder in the process folders is a server folder name.
            foreach (FileSystemInfo fi in d.GetDirectories())
            {
                ServerFolder serverFolder;
                try
                {
                    // Create a server folder class and add it to the collection
                    serverFolder = new ServerFolder(folderNameProcess, fi.Name);
                    // A subfolder whose ServerFolder cannot be built is left out, and the
                    // remaining subfolders are still added.
                    this.Add(serverFolder);

                }
                catch (Exception)
                {
                    
                }

            }

        }
    }
}
