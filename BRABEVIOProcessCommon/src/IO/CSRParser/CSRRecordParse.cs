using System;
using System.Collections;
using System.Globalization;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// Parsing, clearing and copying of a CSR record: the inverse of AsServerResourceRecord and
	/// AsServerResourceRecordPlus.
	/// </summary>
	public partial class CSRRecord : ICloneable
	{
		//**********************************************************************

		/// <summary>
		/// Empties the record
		/// </summary>
		public void Clear()
		{
			recordHeader = "";
			dateStart = DateTime.MinValue;
			dateEnd = DateTime.MinValue;
			shiftCode = ' ';
			listIdentifiers.Clear();
			listResources.Clear();
			isCSRPlusRecord = false;
		}

		//**********************************************************************

		/// <summary>
		/// Fills the record from one line:
		/// header,&lt;date start&gt;,&lt;date end&gt;,&lt;time start&gt;,&lt;time end&gt;,&lt;shift&gt;,&lt;#IDs&gt;[,&lt;ID name&gt;,&lt;ID value&gt;]...,&lt;#RATEs&gt;[,&lt;RATE ID&gt;,&lt;Amount&gt;]...
		/// An empty end date or end time takes the start's. A CSR+ prefix is skipped.
		/// </summary>
		/// <exception cref="FormatException">the line is not a CSR record</exception>
		public void ParseRecord(string textRecord)
		{
			Clear();
			try
			{
				string line = textRecord;
				if (line.StartsWith("CSR+"))
				{
					// "CSR+", two yyyyMMdd dates, the 3-digit account code length, the code, " ,"
					int codeLength = int.Parse(line.Substring(20, 3), CultureInfo);
					line = line.Substring(23 + codeLength + 2);
					isCSRPlusRecord = true;
				}

				IList fields = csvParser.ParseLine(line);
				int idx = 0;
				recordHeader = (string)fields[idx++];
				string startDate = (string)fields[idx++];
				string endDate = (string)fields[idx++];
				string startTime = (string)fields[idx++];
				string endTime = (string)fields[idx++];
				if (endDate.Length == 0) endDate = startDate;
				if (endTime.Length == 0) endTime = startTime;
				dateStart = DateTime.ParseExact(startDate + (startTime.Length > 0 ? " " + startTime : ""), startTime.Length > 0 ? "yyyyMMdd HH:mm:ss" : "yyyyMMdd", CultureInfo);
				dateEnd = DateTime.ParseExact(endDate + (endTime.Length > 0 ? " " + endTime : ""), endTime.Length > 0 ? "yyyyMMdd HH:mm:ss" : "yyyyMMdd", CultureInfo);
				string shift = (string)fields[idx++];
				if (shift.Length > 0) shiftCode = shift[0];

				int identifierCount = int.Parse((string)fields[idx++], CultureInfo);
				for (int i = 0; i < identifierCount; i++)
				{
					string name = (string)fields[idx++];
					listIdentifiers.Add(new CSRIdentifier(name, (string)fields[idx++]));
				}

				int resourceCount = int.Parse((string)fields[idx++], CultureInfo);
				for (int i = 0; i < resourceCount; i++)
				{
					string rateCode = (string)fields[idx++];
					listResources.Add(new CSRResource(rateCode, decimal.Parse((string)fields[idx++], NumberStyles.Number, CultureInfo)));
				}
			}
			catch (Exception exc)
			{
				throw new FormatException("Unable to parse CSR record '" + textRecord + "': " + exc.Message, exc);
			}
		}

		//**********************************************************************

		/// <summary>
		/// A deep copy
		/// </summary>
		public object Clone()
		{
			CSRRecord newRecord = (CSRRecord)MemberwiseClone();
			newRecord.listIdentifiers = (CSRIdentifierCollection)listIdentifiers.Clone();
			newRecord.listResources = (CSRResourceCollection)listResources.Clone();
			newRecord.csvParser = new CSVParser.CSVParserByChar();
			newRecord.csvParser.FieldDelimiter = csvParser.FieldDelimiter;
			newRecord.csvParser.TextQualifier = csvParser.TextQualifier;
			return newRecord;
		}
	}
}
