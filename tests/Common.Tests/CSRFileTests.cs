/*
 * Parses CSR records, writes them in plain and CSR+ form, copies whole files through the reader
 * and writer, collects per-header statistics and sorts files by end date. Each test instance gets
 * its own temporary folder, created in the constructor and deleted with its contents in Dispose,
 * and Write puts input files there. Line builds a record whose start is one hour before the given
 * end, and Plus turns it into its CSR+ line by parsing and reformatting it.
 */
using System;
using System.IO;
using System.Linq;
using BRABEVIO.ProcessCommon.IO.CSRAnalyzer;
using BRABEVIO.ProcessCommon.IO.CSRParser;
using BRABEVIO.ProcessCommon.Sort;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>CSR files: record parsing, reader/writer round trip, analyze, sort</summary>
	public class CSRFileTests : IDisposable
	{
		const string Sample = "S390DB2,20011029,,20:40:47,,2,10,Account_Code,JSAMPLE,Start_Date,2001302,Shift,2,System_ID,PT71,Work_ID,PROD,DB2_System_ID,PT71,Connection_Name,SERVER,Plan_name,DISTSERV,Authorization_ID,JSAMPLE,Correlation_ID,Program,08,ZZ33,425,ZZ35,2983,ZZ36,58229,ZZ32,135.39,ZZ34,211.5,ZZ37,101.68,ZZ38,123.02,Num_Rcds,425";
		readonly string dir = Path.Combine(Path.GetTempPath(), "csr-" + Guid.NewGuid().ToString("N"));

		public CSRFileTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { Directory.Delete(dir, true); }

		static string Line(string header, DateTime end, string account)
		{
			// For end 2024-03-05 10:00 this gives dates 20240305 and 20240305, times 09:00:00 and
			// 10:00:00, two identifiers (one a quoted value holding a comma) and one resource.
			return header + "," + end.AddHours(-1).ToString("yyyyMMdd") + "," + end.ToString("yyyyMMdd") + "," + end.AddHours(-1).ToString("HH:mm:ss") + "," + end.ToString("HH:mm:ss") + ",1,2,Account_Code," + account + ",User,\"Ann, Example\",1,CPU,1.50";
		}

		static string Plus(string line)
		{
			CSRRecord r = new CSRRecord();
			r.ParseRecord(line);
			return r.AsServerResourceRecordPlus;
		}

		string Write(string name, params string[] lines)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllLines(path, lines);
			return path;
		}

		[Fact]
		public void ParseRecordReadsTheSampleAndNamesABadLine()
		{
			CSRRecord r = new CSRRecord();
			r.ParseRecord(Sample);
			Assert.Equal("S390DB2", r.RecordHeader);
			Assert.Equal(new DateTime(2001, 10, 29, 20, 40, 47), r.DateStart);
			Assert.Equal(r.DateStart, r.DateEnd);
			Assert.Equal('2', r.ShiftCode);
			// Item(9) is the tenth identifier pair, Correlation_ID, whose value is Program.
			Assert.Equal(10, r.Identifiers.Count);
			Assert.Equal("Program", r.Identifiers.Item(9).Value);
			Assert.Equal(8, r.Resources.Count);
			// Resources keep file order: ZZ33, ZZ35, ZZ36, then ZZ32 with 135.39.
			Assert.Equal(135.39m, r.Resources.Item(3).Value);
			Assert.False(r.IsCSRPlusRecord);

			// The exception message must quote the whole bad line.
			FormatException e = Assert.Throws<FormatException>(() => r.ParseRecord("S390DB2,2001x029,,,"));
			Assert.Contains("S390DB2,2001x029,,,", e.Message);
		}

		[Fact]
		public void RecordWritesPointDecimalsUnderACommaCulture()
		{
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as decimal separator, so this checks the record still writes a
			// point; the finally puts the thread culture back.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				CSRRecord r = new CSRRecord();
				r.ParseRecord("A,20240301,20240301,01:02:03,01:02:03,1,0,1,CPU,1.50");
				r.Resources.Add(new CSRResource("DISK", 1.23456m, 2));
				// Adding DISK raises the resource count field from 1 to 2, and 1.23456 at 2
				// decimals is written as 1.23.
				Assert.Equal("A,20240301,20240301,01:02:03,01:02:03,1,0,2,CPU,1.50,DISK,1.23", r.AsServerResourceRecord);
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ReaderAndWriterRoundTripPlainAndCSRPlus()
		{
			// Covers a quoted comma, an empty shift with a negative value, and a record with no
			// identifiers or resources ending in an empty field.
			string[] plain = {
				Line("A", new DateTime(2024, 3, 5, 10, 0, 0), "AB"),
				"B,20240301,20240302,00:00:00,23:59:59,,1,Name,\"x y\",2,R1,5.00,R2,-7",
				"C,20240301,20240301,01:02:03,01:02:03,9,0,0," };
			string[] plus = plain.Select(Plus).ToArray();
			Assert.StartsWith("CSR+2024030520240305002AB ,A,", plus[0]);
			foreach (string[] lines in new[] { plain, plus })
			{
				CSRReader reader = new CSRReader();
				CSRWriter writer = new CSRWriter();
				reader.FileOpen(Write("in.txt", lines));
				writer.FileOpen(Path.Combine(dir, "out.txt"), true);
				while (reader.FileMoveNext())
				{
					// Choosing the form per record makes output equal input for both the plain and
					// the CSR+ file.
					writer.WriteCSRPlus = reader.CurrentCSRRecord.IsCSRPlusRecord;
					writer.WriteCSRRecord(reader.CurrentCSRRecord);
				}
				reader.FileClose();
				writer.FileClose();
				Assert.Equal(lines, File.ReadAllLines(Path.Combine(dir, "out.txt")));
			}
		}

		[Fact]
		public void AnalyzeCountsPerHeaderWithTheFirstRecordsNames()
		{
			// The third CPU record names Other and DISK, yet the CPU entry keeps Account_Code,
			// User and CPU from the first CPU record.
			string file = Write("a.txt", Sample, Line("CPU", new DateTime(2024, 3, 5, 10, 0, 0), "X"),
				"CPU,20240301,20240301,00:00:00,01:00:00,,1,Other,1,1,DISK,2", Line("CPU", new DateTime(2024, 3, 1, 8, 0, 0), "Y"));
			CSRAnalyzerStats stats = new CSRAnalyzeFile().Analyze(file);
			Assert.Equal(4, stats.RecordCount);
			Assert.Equal(new DateTime(2001, 10, 29, 20, 40, 47), stats.DateRangeStart);
			Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), stats.DateRangeEnd);
			Assert.Equal(2, stats.Records.Count);
			CSRAnalyzerRecord cpu = stats.Records.Item("CPU");
			Assert.Equal(3, cpu.Count);
			Assert.Equal("Account_Code,User", cpu.Identifiers.Item(0).Name + "," + cpu.Identifiers.Item(1).Name);
			Assert.Equal("CPU", cpu.Resources.Item(0).RateCode);
			Assert.Equal(1, stats.Records.Item("S390DB2").Count);
		}

		static string[] Sort(string input, string output)
		{
			FileSortStats stats = new FileSortStats();
			new FileSortCSRPlus().SortFile(input, output, ref stats);
			return File.ReadAllLines(output);
		}

		[Fact]
		public void SortOrdersByEndDateInMemoryAndThroughWorkFiles()
		{
			DateTime t = new DateTime(2024, 1, 1);
			string[] three = { Line("A", t.AddDays(2), "A"), Line("B", t, "B"), Line("C", t.AddDays(1), "C") };
			// End dates t+2, t and t+1 sort to B, C, A.
			Assert.Equal(new[] { three[1], three[2], three[0] }, Sort(Write("three.txt", three), Path.Combine(dir, "three.out")));

			// 5000 CSR+ records in scrambled end-date order: more than 4096 spill to a work file in %TEMP%
			string temp = Path.Combine(dir, "temp");
			Directory.CreateDirectory(temp);
			// TEMP points into the test folder so the last check can see any work files left
			// behind.
			Environment.SetEnvironmentVariable("TEMP", temp);
			// 7919 shares no factor with 5000, so i*7919%5000 hits each offset 0..4999 once and
			// every end time is distinct.
			string[] big = Enumerable.Range(0, 5000).Select(i => Plus(Line("H" + i, t.AddMinutes(i * 7919 % 5000), "N" + i))).ToArray();
			string[] sorted = Sort(Write("big.txt", big), Path.Combine(dir, "big.out"));
			Assert.Equal(Enumerable.Range(0, 5000).OrderBy(i => i * 7919 % 5000).Select(i => big[i]), sorted);
			Assert.Empty(Directory.GetFiles(temp));
		}
	}
}
