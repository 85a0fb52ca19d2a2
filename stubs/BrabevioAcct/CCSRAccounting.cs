// Stand-in for the BRABEVIOAcct COM engine (ProgID BrabevioAcct.CCSRAccounting), outside code that
// StepRunComBRABEVIOAcct drives through COMClassInstance: it turns the CSR records of the input into
// detail records, one for each resource of a record:
//   <identifier>=<value>[;<identifier>=<value>]...,<header>,<start yyyyMMdd>,<end yyyyMMdd>,<rate code>,<amount>
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using BRABEVIO.ProcessCommon.IO.CSRParser;

namespace BrabevioAcct
{
	[ComVisible(true)]
	[ProgId("BrabevioAcct.CCSRAccounting")]
	public class CCSRAccounting
	{
		public string InputFileName { get; set; }
		public string OutputFileName { get; set; }
		public string DataSourceName { get; set; }
		public string DataSourceUID { get; set; }
		public string DataSourcePWD { get; set; }

		/// <summary>Writes the detail file from the CSR file; false when the input cannot be read</summary>
		public bool Account()
		{
			// The records are read with the common library's CSR reader (plain and CSR+ lines).
			CSRReader reader = new CSRReader();
			try
			{
				reader.FileOpen(InputFileName);
			}
			catch (IOException)
			{
				return false;
			}
			using (StreamWriter detail = new StreamWriter(OutputFileName))
			{
				while (reader.FileMoveNext())
				{
					CSRRecord record = reader.CurrentCSRRecord;
					List<string> pairs = new List<string>();
					for (int i = 0; i < record.Identifiers.Count; i++)
						pairs.Add(record.Identifiers.Item(i).Name + "=" + record.Identifiers.Item(i).Value);
					for (int i = 0; i < record.Resources.Count; i++)
						detail.WriteLine(string.Join(";", pairs) + "," + record.RecordHeader + "," + record.DateStart.ToString("yyyyMMdd") + "," + record.DateEnd.ToString("yyyyMMdd")
							+ "," + record.Resources.Item(i).RateCode + "," + record.Resources.Item(i).Value.ToString(CultureInfo.InvariantCulture));
				}
			}
			reader.FileClose();
			return true;
		}
	}
}
