// Stand-in for the BRABEVIOBill COM engine (ProgID BrabevioBill.CDetailBilling), outside code that
// StepRunComBRABEVIOBill drives through COMClassInstance: from the detail records the Acct engine
// writes (<identifier>=<value>[;...],<header>,<start>,<end>,<rate code>,<amount>) it writes
// the summary file (one line: <record count>,<total amount>), the bill detail file (the detail
// records) and the ident file (the distinct <identifier>=<value> pairs, sorted).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace BrabevioBill
{
	[ComVisible(true)]
	[ProgId("BrabevioBill.CDetailBilling")]
	public class CDetailBilling
	{
		public string InputFileName { get; set; }
		public string SummaryFileName { get; set; }
		public string DetailFileName { get; set; }
		public string IdentFileName { get; set; }
		public string DataSourceName { get; set; }
		public string DataSourceUID { get; set; }
		public string DataSourcePWD { get; set; }

		/// <summary>Writes the three bill files from the detail file; false when the input cannot be read</summary>
		public bool Bill()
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
			List<string> records = new List<string>();
			SortedSet<string> idents = new SortedSet<string>(System.StringComparer.Ordinal);
			decimal total = 0;
			foreach (string line in lines)
			{
				if (line.Trim().Length == 0)
					continue;
				records.Add(line);
				string[] f = line.Split(',');
				total += decimal.Parse(f[f.Length - 1], CultureInfo.InvariantCulture);
				string ids = string.Join(",", f, 0, f.Length - 5);
				foreach (string pair in ids.Split(';'))
					if (pair.Length > 0)
						idents.Add(pair);
			}
			File.WriteAllText(SummaryFileName, records.Count + "," + total.ToString(CultureInfo.InvariantCulture) + "\r\n");
			File.WriteAllLines(DetailFileName, records);
			File.WriteAllLines(IdentFileName, idents);
			return true;
		}
	}
}
