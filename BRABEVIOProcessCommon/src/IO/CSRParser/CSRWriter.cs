/*
 * Writes CSR lines to a text file through a StreamWriter. The call order is FileOpen, then
 * WriteCSRRecord for each record, then FileClose. WriteCSRPlus is checked on every write, so
 * changing it between writes changes the format of later lines only.
 */
using System.IO;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// Writes a CSR file from a producer's code.
	/// </summary>
	public class CSRWriter
	{
		private StreamWriter			streamOutput = null;
		/// <summary>
		/// When true, each record is written with its "CSR+" prefix block.
		/// </summary>
		private bool					writeCSRPlus = false;

		public CSRWriter() {}

		//******************************************************************************

		public bool WriteCSRPlus
		{
			set { writeCSRPlus = value; }
			get { return writeCSRPlus; }
		}

		//******************************************************************************

		public void FileOpen(string filename, bool overwrite)
		{
			// Any stream already open is closed before a new one replaces it.
			FileClose();
			// Overwrite only matters for an existing file: true truncates it and false appends; a
			// missing file is created either way.
			if (File.Exists(filename))
			{
				if (overwrite)
				{
					streamOutput = File.CreateText(filename);
				} else
				{
					streamOutput = File.AppendText(filename);
				}
			} else
			{
				streamOutput = File.CreateText(filename);
			}
		}

		//******************************************************************************

		public void FileClose()
		{
			if (streamOutput != null)
			{
				streamOutput.Close();
				streamOutput = null;
			}
		}

		//******************************************************************************

		public void WriteCSRRecord(CSRRecord BRABEVIOServerResourceRecord)
		{
			// Writing before FileOpen, or after FileClose, raises IOException.
			if (streamOutput == null)
			{
				throw new IOException("Output file has not been opened.");
			}
			if (!writeCSRPlus) {
				streamOutput.WriteLine(BRABEVIOServerResourceRecord.AsServerResourceRecord);
			} else { 
				streamOutput.WriteLine(BRABEVIOServerResourceRecord.AsServerResourceRecordPlus);
			}
		}
	}
}
