/*
 * Holds one resource record: a header, start and end timestamps, a shift code, named identifiers
 * and rate-coded resource values. AsServerResourceRecord turns these into one comma-separated
 * line, and AsServerResourceRecordPlus puts a "CSR+" block in front of that line. Dates, times and
 * numbers are formatted with a fixed en-US culture rather than the thread culture.
 */
using System;
using BRABEVIO.ProcessCommon.IO.CSVParser;
using System.Text;
using System.Globalization;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// Holds a single BRABEVIO CSR record, which is a tagged CSV record. Provides methods for
	/// setting and retrieving field values, parsing tagged CSV records, and for debuggin and reporting.
	/// </summary>
	public partial class CSRRecord
	{
		private string					recordHeader;
		private DateTime				dateStart;
		private DateTime				dateEnd;
		private char					shiftCode;
		private CSRIdentifierCollection	listIdentifiers = new CSRIdentifierCollection();
		private CSRResourceCollection	listResources = new CSRResourceCollection();
		/// <summary>
		/// Configured as comma-delimited with double-quote text qualifiers in the constructor.
		/// </summary>
		private ICSVParser				csvParser = new CSVParserByChar();
		private CultureInfo				CultureInfo = new CultureInfo("en-US");
		private bool                    isCSRPlusRecord = false;

		//**********************************************************************

		public CSRRecord()
		{
			// Parser settings are applied before Clear so the record is fully configured when
			// construction ends.
			csvParser.FieldDelimiter = ',';
			csvParser.TextQualifier = '\"';
			Clear();
		}

		//**********************************************************************

		public string AsServerResourceRecord
		{
			get
			{
				// Identifier values containing a comma or a space are wrapped in double quotes so
				// they stay one field.
				char[] delimitChars = new char[2] {',',' '};
				//	header,<date start>,<date end>,<time start>,<time end>,<shift>,<#IDs>[,<ID name>,<ID value>]...<#RATEs>[,<RATE ID>,<Amount>]...
				StringBuilder	sb = new StringBuilder(2048);
				// Field order: header, start date, end date, start time, end time, shift,
				// identifier count and name/value pairs, then resource count and rate/value pairs.
				sb.Append(recordHeader + ",");
				// Dates and times here are formatted with the fixed en-US culture held by this
				// record, not the thread culture.
				sb.Append(dateStart.ToString("yyyyMMdd", CultureInfo) + ",");
				sb.Append(dateEnd.ToString("yyyyMMdd", CultureInfo) + ",");
				sb.Append(dateStart.ToString("HH:mm:ss", CultureInfo) + ",");
				sb.Append(dateEnd.ToString("HH:mm:ss", CultureInfo) + ",");
				// Only a digit 1 to 9 is written; any other shift code leaves the field empty, but
				// the following comma keeps the column count the same.
				if (shiftCode >= '1' && shiftCode <= '9') {
					sb.Append(shiftCode);
				}
				sb.Append(",");
				sb.Append(listIdentifiers.Count.ToString() + ",");
				for (int idx = 0; idx < listIdentifiers.Count; idx++)
				{
					CSRIdentifier csrIdent = listIdentifiers.Item(idx);
					sb.Append(csrIdent.Name.ToString() + ",");
					// For example the value "A B" is written as "A B" inside double quotes, while
					// "AB" is written as is.
					if (csrIdent.Value.LastIndexOfAny(delimitChars) != -1) {
						sb.Append('\"');
						sb.Append(csrIdent.Value);
						sb.Append('\"');
					} else {
						sb.Append(csrIdent.Value);
					}
					sb.Append(",");
				}
				sb.Append(listResources.Count.ToString() + ",");
				for (int idx = 0; idx < listResources.Count; idx++)
				{
					CSRResource csrResource = listResources.Item(idx);
					sb.Append(csrResource.RateCode + ",");
					// Whole values and values with no known precision use the default decimal
					// text; otherwise the value is formatted with exactly Precision decimals, e.g.
					// 12.34 with precision 0 gives "12" and 12.5 with precision 3 gives "12.500".
					if (csrResource.Value == decimal.Truncate(csrResource.Value) || csrResource.Precision < 0) {
						sb.Append(csrResource.Value.ToString(CultureInfo));
					} else { 
						StringBuilder decimalFormatter = new StringBuilder("#################0");
						if (csrResource.Precision > 0) {
							decimalFormatter.Append(".");
							for (int idxPrec = 0; idxPrec < csrResource.Precision; idxPrec++) {
								decimalFormatter.Append("0");
							}
						}
						sb.Append(csrResource.Value.ToString(decimalFormatter.ToString(), CultureInfo));
					}

					// The comma goes only between resources, so the line has no trailing comma;
					// each identifier pair is always followed by one because the resource count
					// comes next.
					if (idx + 1 < listResources.Count) { 
						sb.Append(",");
					}
				}

				return sb.ToString();
			}
		}

		//**********************************************************************

		public string AsServerResourceRecordPlus
		{
			get
			{
				// The prefix is "CSR+", start and end as yyyyMMdd, the account code length as
				// three digits, the code itself and " ,", e.g. code "AB12" adds "004AB12 ,".
				string csrStr = this.AsServerResourceRecord;
				StringBuilder sb = new StringBuilder(1536);
				sb.Append("CSR+");
				sb.Append(dateStart.ToString("yyyyMMdd", CultureInfo));
				sb.Append(dateEnd.ToString("yyyyMMdd", CultureInfo));
				string acctCode = "";
				for (int idx = 0; idx < listIdentifiers.Count; idx++)
				{
					CSRIdentifier csrIdent = listIdentifiers.Item(idx);
					// The name match ignores case; without an ACCOUNT_CODE identifier the code is
					// empty and its length is written as "000".
					if (csrIdent.Name.ToUpper() == "ACCOUNT_CODE")
					{
						acctCode = csrIdent.Value;
						break;
					}
				}
				sb.Append(acctCode.Length.ToString("d3"));
				sb.Append(acctCode);
				sb.Append(" ,");
				return sb.ToString() + csrStr;
			}
		}

		//**********************************************************************

		public DateTime DateEnd
		{
			get { return dateEnd; }
			set { dateEnd = value; }
		}

		//**********************************************************************

		public DateTime DateStart
		{
			get { return dateStart;}
			set { dateStart = value; }
		}

		//**********************************************************************

		public CSRIdentifierCollection Identifiers
		{
			get { return listIdentifiers; }
			set { listIdentifiers = value; }
		}

		//*********************************************************************

		// added since only BRABEVIO Server Resources created from csr plus records contain the characters "CSR+" at the beginning of the record.
		public bool IsCSRPlusRecord {
			get { return isCSRPlusRecord; }
		}

		//**********************************************************************

		public string RecordHeader
		{
			get { return recordHeader; }
			set { recordHeader = value; }
		}

		//**********************************************************************

		public CSRResourceCollection Resources
		{
			get { return listResources; }
			set { listResources = value; }
		}

		//**********************************************************************

		public char ShiftCode
		{
			get { return shiftCode; }
			set { shiftCode = value; }
		}
	}
}
