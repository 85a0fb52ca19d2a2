using System;
using BRABEVIO.ProcessCommon.IO.CSRAnalyzer;
using BRABEVIO.ProcessCommon.Sort;

namespace BRABEVIO.Examples
{
	/// <summary>
	/// The common library's CSR example: "analyze &lt;file&gt;" prints the record count, the date
	/// range and per record header its count and the identifier and resource names of its first
	/// record; "sort &lt;in&gt; &lt;out&gt;" sorts a CSR or CSR+ file by end date (work files go to %TEMP%).
	/// </summary>
	public class CSRTool
	{
		public static int Main(string[] args)
		{
			if (args.Length == 2 && args[0] == "analyze")
			{
				CSRAnalyzerStats stats = new CSRAnalyzeFile().Analyze(args[1]);
				Console.WriteLine("Records: {0}", stats.RecordCount);
				Console.WriteLine("Date range: {0:yyyyMMdd HH:mm:ss} - {1:yyyyMMdd HH:mm:ss}", stats.DateRangeStart, stats.DateRangeEnd);
				for (int i = 0; i < stats.Records.Count; i++)
				{
					CSRAnalyzerRecord rec = stats.Records.Item(i);
					Console.WriteLine("{0}: {1} records", rec.RecordHeader, rec.Count);
					for (int j = 0; j < rec.Identifiers.Count; j++)
						Console.WriteLine("\tidentifier {0}", rec.Identifiers.Item(j).Name);
					for (int j = 0; j < rec.Resources.Count; j++)
						Console.WriteLine("\tresource {0}", rec.Resources.Item(j).RateCode);
				}
				return 0;
			}
			if (args.Length == 3 && args[0] == "sort")
			{
				FileSortStats sortStats = new FileSortStats();
				FileSortCSRPlus sorter = new FileSortCSRPlus();
				sorter.Initialize(null);
				sorter.SortFile(args[1], args[2], ref sortStats);
				Console.WriteLine("Sorted {0} into {1} by end date", args[1], args[2]);
				return 0;
			}
			Console.WriteLine("usage: CSRTool analyze <file> | CSRTool sort <in> <out>");
			return 1;
		}
	}
}
