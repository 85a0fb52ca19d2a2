/*
 * Writes a fixed block of text to a file on demand and can delete that file later, each action
 * gated by its own flag. JobFileParser creates one per GenerateExternalFile element and keeps it
 * on the step; GenerateFile checks the name and contents, honours the overwrite and directory
 * flags, then writes, while RemoveFile deletes only when removal was allowed.
 */
using System;
using System.IO;

namespace BRABEVIO.Process.JobRunner
{
	public class ExternalFileGenerator
	{
		/// <summary>
		/// Defaults to overwriting allowed, no directory creation and no removal; these arguments
		/// replace the field initializers below.
		/// </summary>
		public ExternalFileGenerator(string filename, string fileContents) 
			: this(filename, true, false, false, fileContents)
		{
		}

		private string filename=null;
		private string fileContents=null;
		private bool allowOverwrite=true;
		private bool allowCreatePath=true;
		private bool allowRemove=false;

		public ExternalFileGenerator(string filename, bool allowOverwrite, bool allowCreatePath, bool allowRemove, string fileContents)
		{
			this.filename = filename;
			this.allowOverwrite = allowOverwrite;
			this.allowCreatePath = allowCreatePath;
			this.allowRemove = allowRemove;
			this.FileContents = fileContents;
		}

		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		public string FileContents
		{
			get { return fileContents; }
			set { fileContents = value; }
		}

		public bool AllowCreatePath
		{
			get { return allowCreatePath; }
			set { allowCreatePath = value; }
		}

		public bool AllowOverwrite
		{
			get { return allowOverwrite; }
			set { allowOverwrite = value; }
		}

		public bool AllowRemove
		{
			get { return allowRemove; }
			set { allowRemove = value; }
		}

		public void GenerateFile()
		{
			if (this.filename==null || this.filename.Length==0)
			{
				throw new ArgumentNullException("Filename not specified");
			}

			if (this.fileContents==null || this.fileContents.Length==0)
			{
				throw new ArgumentNullException("File contents not specified");
			}

			// An existing file is replaced only when overwriting is allowed; otherwise nothing is
			// written.
			if (File.Exists(this.filename) && !this.allowOverwrite)
			{
				throw new IOException("File '"+this.filename+"' already exists");
			}

			if (this.allowCreatePath)
			{
				// A bare name such as out.txt has an empty directory part, so no directory is
				// created and the file lands in the current directory.
				string finalPath = Path.GetDirectoryName(this.filename);
				if (finalPath!=String.Empty)
					Directory.CreateDirectory(finalPath);
			}

            StreamWriter sw = null;
			try
			{
				// FileMode.Create truncates an existing file, and FileShare.ReadWrite lets other
				// handles read or write it meanwhile.
				sw = new StreamWriter(new FileStream( this.filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite));
				sw.Write(this.fileContents);
				sw.Close();
                // Clearing the reference after the explicit Close keeps the finally block from
                // closing a second time; it only closes when Write or Close threw.
                sw = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
            finally
            {
                if (sw != null) 
                    sw.Close();
            }

		}

		public bool RemoveFile()
		{
			if (!this.allowRemove)
				return false;

			if (this.filename==null || this.filename.Length==0)
			{
				throw new ArgumentNullException("Filename not specified");
			}

			try
			{
				if (File.Exists(this.filename))
				{
					File.Delete(this.filename);
				}
				// True when the file is absent afterwards, which includes a file that never
				// existed; any exception yields false.
				return !File.Exists(this.filename);
			}
			catch
			{
				return false;
			}
		}

	}
}
