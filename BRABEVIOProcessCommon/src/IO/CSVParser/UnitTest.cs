/*
 * Runs one sample CSV line through an ICSVParser and prints each field with its index; the loop
 * makes a single pass, using CSVParserByChar.
 */
using System;

namespace BRABEVIO.ProcessCommon.IO.CSVParser
{
	/// <summary>
	/// Summary description for UnitTest.
	/// </summary>
	public class UnitTest
	{
		public static void Main()
		{
			TestCSVParser();
		}

		private static void TestCSVParser()
		{
			Console.WriteLine("***Start CSVParser testing...");

			string line = "";
			ICSVParser parser = null;


			for (int i=0; i < 1; i++)
			{
				if (i == 0)
				{
					Console.WriteLine("\tCSV Parser - Regular Expression");
					parser = new CSVParserByChar();
				}


				// Quotes are stripped and the quoted comma kept; the trailing comma adds an empty
				// seventh field.
				line = "\"GRC.USNY.EAST.N-AMERICA\",\"Sample, Ann Example Trading Shop\",\"ASAMPLE\",24,32,\"John Example\",";

				string[] lineParsed = (string[]) parser.ParseLine(line);
				for (int j=0; j < lineParsed.Length; j++)
				{
					Console.WriteLine("\t\tString#{0}=[{1}]", j, lineParsed[j]);
				}
			}


			Console.WriteLine("***Stop CSVParser tests...");
			Console.WriteLine();
		}
	}
}
