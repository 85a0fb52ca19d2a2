/*
 * Reads a text file line by line and parses each line into one CSRRecord that the reader reuses.
 * The call order is FileOpen, then FileMoveNext until it returns false, then FileClose.
 * CurrentCSRRecord returns the same object after every move, so a caller that needs earlier
 * records must copy their values.
 */
using System.IO;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// Provides an iterator-like means to read a CSR and provide CSRRecord objects.
	/// </summary>
	public class CSRReader
	{
		private StreamReader				streamInput = null;
		/// <summary>
		/// A single instance is overwritten by each successful FileMoveNext.
		/// </summary>
		private CSRRecord					csrRecord = new CSRRecord();
		private string						filename = null;
		/// <summary>
		/// True before any file is opened and after close, so FileAtEnd reports true whenever no
		/// read is possible.
		/// </summary>
		private bool						atEOF = true;

		public CSRReader() {}

		public CSRRecord CurrentCSRRecord
		{
			get { return csrRecord; }
		}

		public bool FileAtEnd
		{
			get { return atEOF; }
		}

		public bool FileIsOpen
		{
			get { return (streamInput != null); }
		}

		public string Filename
		{
			get { return filename; }
		}

		/// <summary>
		/// Any file already open is closed first; Filename is cleared before opening, so if
		/// File.OpenText throws, Filename stays null.
		/// </summary>
		public void FileOpen(string filename)
		{
			FileClose();
			this.filename = null;
			streamInput = File.OpenText(filename);
			atEOF = false;
			this.filename = filename;
		}

		public bool FileMoveNext()
		{
			// Requires a prior FileOpen; streamInput is null otherwise. ReadLine returns null at
			// end of file, which ends the iteration.
			string textFileRecord = streamInput.ReadLine();
			atEOF = (textFileRecord == null);

			// At end of file the current record keeps the contents of the last parsed line.
			if (!atEOF) {
				csrRecord.ParseRecord(textFileRecord);
			}
			return !atEOF;
		}

		public void FileClose()
		{
			atEOF = true;
			if (streamInput != null)
			{
				streamInput.Close();
				streamInput = null;
			}
		}
	}
}
