/*
 * Calls common-library helpers directly: two CSV line parsers, a keyword=value parser, a UNC path
 * level counter, a reader collecting a child process's output, date keywords, macro expansion and
 * a date-stamping trace listener. MacroExpander.AddMacro is called on the class itself, so
 * registered macros are not tied to one test instance. Tests that replace Console.Out restore it
 * in a finally.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using BRABEVIO.ProcessCommon;
using BRABEVIO.ProcessCommon.Date;
using BRABEVIO.ProcessCommon.IO;
using BRABEVIO.ProcessCommon.IO.CSVParser;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>The common library's calls that no step reaches</summary>
	public class CommonLibraryTests
	{
		/// <summary>
		/// Seven fields: quoted ones, one holding a comma, and a trailing comma that makes the last
		/// field empty.
		/// </summary>
		const string CsvLine = "\"GRC.USNY.EAST.N-AMERICA\",\"Sample, Ann Example Trading Shop\",\"ASAMPLE\",24,32,\"John Example\",";

		[Fact]
		public void CSVParsersKeepTheQuotedCommaAndTheTrailingEmptyField()
		{
			Assert.Equal(new[] { "GRC.USNY.EAST.N-AMERICA", "Sample, Ann Example Trading Shop", "ASAMPLE", "24", "32", "John Example", "" },
				new CSVParserByChar().ParseLine(CsvLine).Cast<string>());
			// the regular expression splits outside quotes and leaves the qualifiers in the values
			Assert.Equal(new[] { "\"GRC.USNY.EAST.N-AMERICA\"", "\"Sample, Ann Example Trading Shop\"", "\"ASAMPLE\"", "24", "32", "\"John Example\"", "" },
				new CSVParserRegEx().ParseLine(CsvLine).Cast<string>());
		}

		[Fact]
		public void CSVParserRegExSplitsAtAPipeOrADotDelimiter()
		{
			CSVParserRegEx parser = new CSVParserRegEx();
			parser.FieldDelimiter = '|';
			// A delimiter inside quotes does not split, and the quotes stay in the value.
			Assert.Equal(new[] { "a", "\"b|c\"", "d" }, parser.ParseLine("a|\"b|c\"|d").Cast<string>());
			parser.FieldDelimiter = '.';
			// A trailing delimiter yields a final empty field.
			Assert.Equal(new[] { "10", "20", "" }, parser.ParseLine("10.20.").Cast<string>());
		}

		[Fact]
		public void KeywordValueParserReadsItsDocExample()
		{
			// Pairs split at semicolons; spaces around a keyword or value are dropped but inner
			// spaces stay, single quotes are removed, and keys come back in input order.
			IDictionary d = KeywordValueParser.Parse(@"keyword1=value2;keyword2=value2; keyword 3 = value3; keyword 4 = 'value4'; keyword5='value5'");
			Assert.Equal(new[] { "keyword1", "keyword2", "keyword 3", "keyword 4", "keyword5" }, d.Keys.Cast<string>());
			Assert.Equal(new[] { "value2", "value2", "value3", "value4", "value5" }, d.Values.Cast<string>());
		}

		[Fact]
		public void NumLevelsCountsFoldersBelowTheShare()
		{
			// Levels are folders below machine and share; a trailing backslash after the share, or
			// after the machine name, counts as one level.
			Assert.Equal(2, PathUtil.NumLevels(@"\\Machine\Drive$\Folder001\Folder002"));
			Assert.Equal(1, PathUtil.NumLevels(@"\\Machine\Drive$\Folder001"));
			Assert.Equal(0, PathUtil.NumLevels(@"\\Machine\Drive$"));
			Assert.Equal(1, PathUtil.NumLevels(@"\\Machine\Drive$\"));
			Assert.Equal(1, PathUtil.NumLevels(@"\\Machine\"));
		}

		[Fact]
		public void RedirectedStreamReaderCapturesAChildsOutput()
		{
			ProcessStartInfo psi = new ProcessStartInfo("sh", "-c \"echo one; echo two\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
			using (RedirectedStreamReader reader = new RedirectedStreamReader(p, p.StandardOutput))
			{
				// WaitForExit returns once the child has exited and its output has been collected.
				reader.WaitForExit();
				Assert.Equal("one\ntwo\n", reader.Output);
				Assert.True(p.HasExited);
			}
		}

		[Fact]
		public void DateKeywordsAndParseDate()
		{
			DateTime today = DateTime.Today, end = today.AddDays(1).AddSeconds(-1);
			DateTime start, stop;
			BRABEVIODate.ParseDate("curmon", out start, out stop);
			// today.AddDays(1 - today.Day) is the first of this month; keywords match without
			// regard to case.
			Assert.Equal(today.AddDays(1 - today.Day), start);
			Assert.Equal(start.AddMonths(1).AddSeconds(-1), stop);
			// A leading ** is accepted, and PREDAY covers all of yesterday to 23:59:59.
			BRABEVIODate.ParseDate("**PREDAY", out start, out stop);
			Assert.Equal(new[] { today.AddDays(-1), end.AddDays(-1) }, new[] { start, stop });
			BRABEVIODate.ParseDate("CURWEK", out start, out stop);
			Assert.Equal(new[] { DayOfWeek.Sunday, DayOfWeek.Saturday }, new[] { start.DayOfWeek, stop.DayOfWeek });
			Assert.Equal(6, (stop.Date - start).Days);
			Assert.InRange(today, start, stop);
			Assert.Equal(end, BRABEVIODate.GetDateEndFromKeyword("CURDAY"));
			BRABEVIODate.ParseDate("20240229", out start, out stop);
			Assert.Equal(new[] { new DateTime(2024, 2, 29), new DateTime(2024, 2, 29, 23, 59, 59) }, new[] { start, stop });
			// 2023 is no leap year, so 29 February is a format error; an unknown keyword throws
			// ArgumentException.
			Assert.Throws<FormatException>(() => BRABEVIODate.ParseDate("20230229", out start, out stop));
			Assert.Throws<ArgumentException>(() => BRABEVIODate.GetDateRangeFromKeyword("NEXDAY", out start, out stop));
		}

		[Fact]
		public void MacroExpanderUsesUserMacrosEnvironmentAndDateKeywords()
		{
			DateTime today = DateTime.Today;
			MacroExpander.AddMacro("Site", "north");
			// Names match without regard to case, unknown names fall back to environment
			// variables, and a date keyword with _start or _end expands to that end of its range
			// as yyyyMMdd.
			Assert.Equal("north/" + Environment.GetEnvironmentVariable("PATH") + "/" + today.AddDays(1 - today.Day).ToString("yyyyMMdd") + "-" + today.AddDays(-1).ToString("yyyyMMdd"),
				MacroExpander.ExpandMacroString("%SITE%/%Path%/%CURMON_start%-%preday_end%"));
		}

		[Fact]
		public void MacroExpanderLeavesTextThatIsNoMacroUnchanged()
		{
			// Unknown names and lone percent signs pass through unchanged.
			Assert.Equal("%Report_end% of 50% or 60%", MacroExpander.ExpandMacroString("%Report_end% of 50% or 60%"));
			// a LogDate that is a plain date is both ends of its day
			MacroExpander.AddMacro("LogDate", "20240105");
			Assert.Equal("20240105-20240105", MacroExpander.ExpandMacroString("%LogDate_start%-%LogDate_end%"));
		}

		[Fact]
		public void DateStampTraceListenerStampsEachLineAtItsIndent()
		{
			System.IO.TextWriter console = Console.Out;
			System.IO.StringWriter output = new System.IO.StringWriter();
			Console.SetOut(output);
			try
			{
				BRABEVIO.ProcessCommon.Trace.DateStampTraceListener listener = new BRABEVIO.ProcessCommon.Trace.DateStampTraceListener();
				listener.IndentLevel = 1;
				listener.WriteLine("hello");
			}
			finally
			{
				Console.SetOut(console);
			}
			string line = output.ToString();
			// Indent level 1 shows as two spaces before the stamp.
			Assert.StartsWith("  ", line);
			Assert.EndsWith(" hello\n" + Environment.NewLine, line);
			// Parse throws, failing the test, unless the text between indent and message is a
			// date.
			DateTime.Parse(line.Substring(2, line.IndexOf(" hello") - 2));
		}
	}
}
