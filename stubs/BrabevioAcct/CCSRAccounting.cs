// Stand-in for the BRABEVIOAcct COM engine (ProgID BrabevioAcct.CCSRAccounting), outside code that
// StepRunComBRABEVIOAcct drives through COMClassInstance: it turns the CSR records of the input into
// detail records, one for each resource of a record:
//   <identifier>=<value>[;<identifier>=<value>]...,<header>,<start yyyyMMdd>,<end yyyyMMdd>,<rate code>,<amount>
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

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
			string[] lines;
			try
			{
				lines = File.ReadAllLines(InputFileName);
			}
			catch (IOException)
			{
				return false;
			}
			using (StreamWriter detail = new StreamWriter(OutputFileName))
			{
				foreach (string line in lines)
				{
					if (line.Trim().Length == 0)
						continue;
					// header,<date start>,<date end>,<time start>,<time end>,<shift>,<#IDs>[,<ID name>,<ID value>]...,<#RATEs>[,<RATE ID>,<Amount>]...
					List<string> f = Fields(line.StartsWith("CSR+") ? line.Substring(25 + int.Parse(line.Substring(20, 3))) : line);
					int ids = int.Parse(f[6]);
					List<string> pairs = new List<string>();
					for (int i = 0; i < ids; i++)
						pairs.Add(f[7 + 2 * i] + "=" + f[8 + 2 * i]);
					int rates = 7 + 2 * ids;
					for (int i = 0; i < int.Parse(f[rates]); i++)
						detail.WriteLine(string.Join(";", pairs) + "," + f[0] + "," + f[1] + "," + (f[2].Length > 0 ? f[2] : f[1]) + "," + f[rates + 1 + 2 * i] + "," + f[rates + 2 + 2 * i]);
				}
			}
			return true;
		}

		/// <summary>The comma-separated fields of a line, a double-quoted field keeping its commas</summary>
		private static List<string> Fields(string line)
		{
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			foreach (char c in line)
			{
				if (c == '"')
					quoted = !quoted;
				else if (c == ',' && !quoted)
				{
					fields.Add(field.ToString());
					field.Length = 0;
				}
				else
					field.Append(c);
			}
			fields.Add(field.ToString());
			return fields;
		}
	}
}
