/*
 * Keeps CSRAnalyzerRecord entries keyed by record header, keeping one entry per header and
 * counting repeats.
 */
using System.Collections.Specialized;

namespace BRABEVIO.ProcessCommon.IO.CSRAnalyzer
{
	/// <summary>
	/// Summary description for CSRAnalyzeRecordCollection.
	/// </summary>
	public class CSRAnalyzerRecordCollection : NameObjectCollectionBase
	{
		/// <summary>
		/// For a header already present, the existing entry's Count rises by one and the passed
		/// record is discarded, so identifiers and resources stay those of the first record.
		/// </summary>
		public void Add(CSRAnalyzerRecord csrInfo)
		{
			CSRAnalyzerRecord csrExisting = (CSRAnalyzerRecord) BaseGet(csrInfo.RecordHeader);
			if (csrExisting != null)
			{
				csrExisting.Count++;
			} else {
				BaseAdd(csrInfo.RecordHeader, csrInfo);
			}
		}

		public void Clear()
		{
			while (Count > 0)
			{
				BaseRemoveAt(0);
			}
			BaseClear();
		}

		public CSRAnalyzerRecord Item(int idx)
		{
			return (CSRAnalyzerRecord) BaseGet(idx);
		}

		/// <summary>
		/// Returns null when no entry has that header, which lets callers test for a first
		/// occurrence.
		/// </summary>
		public CSRAnalyzerRecord Item(string recordHeader)
		{
			return (CSRAnalyzerRecord) BaseGet(recordHeader);
		}
	}
}
