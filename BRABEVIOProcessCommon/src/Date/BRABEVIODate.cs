/*
 * Turns date keywords (RNDATE or RUNDATE, CURDAY, CURWEK, CURMON, PREDAY, PREWEK, PREMON, each
 * optionally prefixed with "**" and matched case-insensitively) into a start and end DateTime, and
 * formats and parses yyyyMMdd dates. The start and end getters either compute values from
 * DateTime.Now or, when the process-wide UsePrecomputedDates flag is set, return the matching
 * static fields. GetDateRangeFromKeyword validates the keyword before calling both getters.
 * ParseDate accepts either a keyword or a literal yyyyMMdd date and returns a range in both cases.
 */
using System;
using System.Globalization;

namespace BRABEVIO.ProcessCommon.Date
{
	/// <summary>
	/// Summary description for BRABEVIODate.
	/// </summary>
	public sealed class BRABEVIODate
	{
		/// <summary>
		/// Each keyword has a start member and an end member; numbering starts at 1, with all
		/// starts listed before all ends.
		/// </summary>
		public enum	EDateType {
			RNDATE_START = 1,
			CURDAY_START,
			CURWEK_START,
			CURMON_START,
			PREDAY_START,
			PREWEK_START,
			PREMON_START,
			RNDATE_END,
			CURDAY_END,
			CURWEK_END,
			CURMON_END,
			PREDAY_END,
			PREWEK_END,
			PREMON_END
		}

		/// <summary>
		/// Static, so setting it changes the result of every later keyword lookup in the process.
		/// </summary>
		static private bool usePrecomputedDatesValue = false;
		public static bool UsePrecomputedDates
		{
			get { return usePrecomputedDatesValue; }
			set { usePrecomputedDatesValue = value; }
		}

		/// <summary>
		/// Values returned only while UsePrecomputedDates is true, one start and one end per
		/// keyword.
		/// </summary>
		private static DateTime RNDATE_Start;
		private static DateTime CURDAY_Start;
		private static DateTime CURWEK_Start;
		private static DateTime CURMON_Start;
		private static DateTime PREDAY_Start;
		private static DateTime PREWEK_Start;
		private static DateTime PREMON_Start;
		private static DateTime RNDATE_End;
		private static DateTime CURDAY_End;
		private static DateTime CURWEK_End;
		private static DateTime CURMON_End;
		private static DateTime PREDAY_End;
		private static DateTime PREWEK_End;
		private static DateTime PREMON_End;

		/// <summary>
		/// Invariant culture keeps the Gregorian calendar and ASCII digits whatever the thread
		/// culture is.
		/// </summary>
		public static string ConvertDateToYYYYMMDD(DateTime dt)
		{
			return dt.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// MMM gives the invariant English month abbreviation, so March renders as "Mar".
		/// </summary>
		public static string ConvertDateToShortDisplay(DateTime dt)
		{
			return dt.ToString("yyyy-MMM-dd", DateTimeFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// ToUpper throws on a null keyword; an unrecognised keyword falls to the default branch
		/// and yields the run-date end rather than an error.
		/// </summary>
		public static DateTime GetDateEndFromKeyword(string BRABEVIOKeyword)
		{
			switch (BRABEVIOKeyword.ToUpper())
			{
				case "**RNDATE":
				case "RNDATE":
				case "RUNDATE":
					if (usePrecomputedDatesValue) {
						return RNDATE_End;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
					}

				case "**CURDAY":
				case "CURDAY":
					if (usePrecomputedDatesValue) {
						return CURDAY_End;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
					}

				case "**CURWEK":
				case "CURWEK":
					if (usePrecomputedDatesValue) {
						return CURWEK_End;
					} else {
						// DayOfWeek counts Sunday as 0, so on a Wednesday (3) this steps back 3
						// days to Sunday and then forward 6 to Saturday 23:59:59.
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59)
							.AddDays(-(int) DateTime.Now.DayOfWeek)
							.AddDays(6);
					}

				case "**CURMON":
				case "CURMON":
					if (usePrecomputedDatesValue) {
						return CURMON_End;
					} else {
						// DaysInMonth picks the month's last day, for example 29 for February in a
						// leap year.
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month,
							DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
					}

				case "**PREDAY":
				case "PREDAY":
					if (usePrecomputedDatesValue) {
						return PREDAY_End;
					} else { 
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59)
							.AddDays(-1);
					}

				case "**PREWEK":
				case "PREWEK":
					if (usePrecomputedDatesValue) {
						return PREWEK_End;
					} else {
						// Going back DayOfWeek plus 7 days reaches the previous week's Sunday;
						// adding 6 gives that week's Saturday, e.g. Wednesday: -3-7+6 = 4 days
						// back.
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59)
							.AddDays(-(int) DateTime.Now.DayOfWeek - 7)
							.AddDays(6);
					}

				case "**PREMON":
				case "PREMON":
					if (usePrecomputedDatesValue) {
						return PREMON_End;
					} else {
						DateTime dtCur = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
						// AddMonths may clamp the day (31 March becomes the last day of February),
						// but only the year and month are used afterwards.
						DateTime dtPrevMon = dtCur.AddMonths(-1);
						return new DateTime(dtPrevMon.Year, dtPrevMon.Month, DateTime.DaysInMonth(dtPrevMon.Year, dtPrevMon.Month), 23, 59, 59);
					}

				default:
					if (usePrecomputedDatesValue) {
						return RNDATE_End;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
					}
			}
		}

		/// <summary>
		/// Mirrors GetDateEndFromKeyword with midnight instead of 23:59:59, so each keyword's start
		/// and end bound the same period.
		/// </summary>
		public static DateTime GetDateStartFromKeyword(string BRABEVIOKeyword)
		{
			switch (BRABEVIOKeyword.ToUpper())
			{
				case "**RNDATE":
				case "RNDATE":
				case "RUNDATE":
					if (usePrecomputedDatesValue) {
						return RNDATE_Start;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
					}

				case "**CURDAY":
				case "CURDAY":
					if (usePrecomputedDatesValue) {
						return CURDAY_Start;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
					}

				case "**CURWEK":
				case "CURWEK":
					if (usePrecomputedDatesValue) {
						return CURWEK_Start;
					} else {
						// Back to the Sunday of the current week at 00:00:00.
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0)
							.AddDays(-(int) DateTime.Now.DayOfWeek);
					}

				case "**CURMON":
				case "CURMON":
					if (usePrecomputedDatesValue) {
						return CURMON_Start;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
					}

				case "**PREDAY":
				case "PREDAY":
					if (usePrecomputedDatesValue) {
						return PREDAY_Start;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0)
							.AddDays(-1);
					}

				case "**PREWEK":
				case "PREWEK":
					if (usePrecomputedDatesValue) {
						return PREWEK_Start;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0)
							.AddDays(-(int) DateTime.Now.DayOfWeek - 7);
					}

				case "**PREMON":
				case "PREMON":
					if (usePrecomputedDatesValue) {
						return PREMON_Start;
					} else {
						// The first day of the current month minus one month is the first day of
						// the previous month; in January this gives 1 December of the prior year.
						DateTime dtStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
						return dtStart.AddMonths(-1);
					}

				default:
					if (usePrecomputedDatesValue) {
						return RNDATE_Start;
					} else {
						return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
					}
			}
		}

		/// <summary>
		/// Unlike the two getters, this throws ArgumentException for an unknown keyword instead of
		/// falling back to the run date.
		/// </summary>
		public static void GetDateRangeFromKeyword(string BRABEVIOKeyword, out DateTime dateStart, out DateTime dateEnd)
		{
			if (!IsValidKeyword(BRABEVIOKeyword)) {
				throw new ArgumentException("Invalid BRABEVIO date keyword '" + BRABEVIOKeyword + "' specified");
			}
			dateStart = GetDateStartFromKeyword(BRABEVIOKeyword);
			dateEnd = GetDateEndFromKeyword(BRABEVIOKeyword);
		}
	
		/// <summary>
		/// The set of keywords accepted here must match the cases in both getters' switches; a
		/// keyword added to only one place would be rejected here or fall to a default branch
		/// there.
		/// </summary>
		public static bool IsValidKeyword(string BRABEVIOKeyword)
		{
			switch (BRABEVIOKeyword.ToUpper())
			{
				case "RNDATE":
				case "**RNDATE":
				case "RUNDATE":
				case "**CURDAY":
				case "CURDAY":
				case "CURWEK":
				case "**CURWEK":
				case "CURMON":
				case "**CURMON":
				case "PREDAY":
				case "**PREDAY":
				case "PREWEK":
				case "**PREWEK":
				case "PREMON":
				case "**PREMON":
					return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the current thread culture, unlike ConvertDateToYYYYMMDD, which uses the invariant
		/// culture.
		/// </summary>
		public static string FormatDateUS(DateTime dateTime)
		{
			return dateTime.ToString("yyyyMMdd");
		}
		
		/// <summary>
		/// Keywords take precedence; any other text must be an exact yyyyMMdd date.
		/// </summary>
		public static void ParseDate(string dateOrKeyword, out DateTime dateRangeStart, out DateTime dateRangeEnd) {
			if (BRABEVIODate.IsValidKeyword(dateOrKeyword)) {
				// is a valid keyword - compute the values
				BRABEVIODate.GetDateRangeFromKeyword(dateOrKeyword, out dateRangeStart, out dateRangeEnd);
			} else {
				// Parsing with en-US throws FormatException for text that is neither a keyword nor
				// eight digits forming a valid date.
				CultureInfo cicEnUS = new CultureInfo("en-US");
				// not a valid keyword - parse as std BRABEVIO date format - returns are single day range
				dateRangeStart = DateTime.ParseExact(dateOrKeyword, "yyyyMMdd", cicEnUS);
				// The range runs from midnight to 23:59:59 of the parsed day, as a day keyword's does.
				dateRangeEnd = dateRangeStart.AddDays(1).AddSeconds(-1);
			}
		}
	}
}
