/*
 * Console entry point that prints the start and end of each "**"-prefixed date keyword as
 * "yyyyMMdd HH:mm:ss". Values come from the live clock unless UsePrecomputedDates was set
 * beforehand, so the output depends on the day it runs.
 */
using System;

namespace BRABEVIO.ProcessCommon.Date
{
	/// <summary>
	/// Summary description for UnitTest.
	/// </summary>
	public class UnitTest
	{
		public UnitTest()
		{		}

		/// <summary>
		/// Runs only the keyword test; nothing is asserted, so results have to be checked by
		/// reading the output.
		/// </summary>
		public static void Main()
		{
			TestKeywords();
		}

		/// <summary>
		/// Start and end are fetched in separate calls, so each line reads the clock more than once
		/// and could straddle midnight.
		/// </summary>
		private static void TestKeywords()
		{
			Console.WriteLine("***Start KEYWORD tests...");
			Console.WriteLine("RNDATE = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**RNDATE").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**RNDATE").ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("CURDAY = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**CURDAY").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**CURDAY").ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("CURWEK = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**CURWEK").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**CURWEK").ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("CURMON = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**CURMON").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**CURMON").ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("PREDAY = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**PREDAY").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**PREDAY").ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("PREWEK = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**PREWEK").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**PREWEK").ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("PREMON = {0}...{1}", BRABEVIODate.GetDateStartFromKeyword("**PREMON").ToString("yyyyMMdd HH:mm:ss"), BRABEVIODate.GetDateEndFromKeyword("**PREMON").ToString("yyyyMMdd HH:mm:ss"));
			Console.WriteLine("***Stop KEYWORD tests...");
			Console.WriteLine("");

		}

	}
}
