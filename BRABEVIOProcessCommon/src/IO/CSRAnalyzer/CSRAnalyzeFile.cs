using BRABEVIO.ProcessCommon.IO.CSRParser;

namespace BRABEVIO.ProcessCommon.IO.CSRAnalyzer
{
	/// <summary>
	/// Summary description for CSRAnalyzer.
	/// </summary>
	public class CSRAnalyzeFile
	{
		public CSRAnalyzeFile()
		{	}

		/// <summary>
		/// Count the records of a CSR file per record header, together with the overall
		/// date range and the identifier and resource map of the first record of each header.
		/// </summary>
		public CSRAnalyzerStats Analyze(string CSRFilename)
		{
			CSRReader			csrReader = new CSRReader();
			CSRRecord			csrRecord = null;
			CSRAnalyzerStats	csrAnalyzerStats = new CSRAnalyzerStats();

			csrReader.FileOpen(CSRFilename);
			while (csrReader.FileMoveNext())
			{
				csrRecord = csrReader.CurrentCSRRecord;		// just get a convenience handle
	
				csrAnalyzerStats.RecordCount++;
				// The stats start at MaxValue and MinValue, so the first record always sets both
				// bounds. An empty file leaves them inverted.
				if (csrRecord.DateStart < csrAnalyzerStats.DateRangeStart)
				{
					csrAnalyzerStats.DateRangeStart = csrRecord.DateStart;
				} 
				if (csrRecord.DateEnd > csrAnalyzerStats.DateRangeEnd)
				{
					csrAnalyzerStats.DateRangeEnd = csrRecord.DateEnd;
				}

				// Only the first record seen for each header supplies identifiers and resources.
				if (csrAnalyzerStats.Records.Item(csrRecord.RecordHeader) == null)
				{	// first instance of this key
					CSRAnalyzerRecord	csrAnalyzerRec = new CSRAnalyzerRecord();
					csrAnalyzerRec.RecordHeader = csrRecord.RecordHeader;
					// These are cloned because the reader refills one CSRRecord for every line,
					// and the next read would overwrite them.
					csrAnalyzerRec.Identifiers = (CSRIdentifierCollection) csrRecord.Identifiers.Clone();
					csrAnalyzerRec.Resources = (CSRResourceCollection) csrRecord.Resources.Clone();
					csrAnalyzerStats.Records.Add(csrAnalyzerRec);
				} else 
				{
					// A new entry starts at Count 1, so this counts the records after the first.
					csrAnalyzerStats.Records.Item(csrRecord.RecordHeader).Count++;
				}
			}
			csrReader.FileClose();
			

			return csrAnalyzerStats;
		}
	}
}
