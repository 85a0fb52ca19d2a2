/*
 * Holds one record header's summary for the analyzer: the header, how many records carried it, and
 * copies of the identifiers and resources from the first such record.
 */
using BRABEVIO.ProcessCommon.IO.CSRParser;

namespace BRABEVIO.ProcessCommon.IO.CSRAnalyzer
{
	/// <summary>
	/// Summary description for CSRAnalyzeRecord.
	/// </summary>
	public class CSRAnalyzerRecord
	{
		public CSRAnalyzerRecord()
		{	}

		private string						_recordHeader = null;
		/// <summary>
		/// Starts at 1 because an entry is created when its header is first seen; later records
		/// with the same header only increment it.
		/// </summary>
		private int                         _numInstancesOfRecord = 1;
		/// <summary>
		/// Initialised to empty collections so the properties are never null unless a caller
		/// assigns null.
		/// </summary>
		private CSRIdentifierCollection		_listIdentifiers = new CSRIdentifierCollection();
		private CSRResourceCollection		_listResources = new CSRResourceCollection();

		public string RecordHeader
		{
			get { return _recordHeader; }
			set { _recordHeader = value; }
		}

		public int Count
		{
			get {return _numInstancesOfRecord; }
			set { _numInstancesOfRecord = value; }
		}

		public CSRIdentifierCollection Identifiers
		{
			get { return _listIdentifiers; }
			set { _listIdentifiers = value; }
		}

		public CSRResourceCollection Resources
		{
			get { return _listResources; }
			set { _listResources = value; }
		}
	}
}
