/*
 * Exercises the CSR reader and writer against fixed sample files and prints results to the
 * console. Main runs the reader test, then the writer test. Each test opens its files, loops until
 * FileAtEnd, calling FileMoveNext before reading CurrentCSRRecord, and closes what it opened.
 * DisplayCSRRecord prints a record's header, start and end times, shift code, identifiers and
 * resources.
 */
using System;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// CSR Unit Test
	/// </summary>
	public class UnitTest
	{
		public static void Main()
		{
            TestCSRReader();
            TestCSRWriter();
		}

        private static void TestCSRRecord()
        {
            Console.WriteLine("***Start CSR Record testing...");

            CSRRecord oCSR = new CSRRecord();
            // One comma-separated sample line is parsed straight into a record without using a
            // reader or file.
            oCSR.ParseRecord("S390DB2,20011029,,20:40:47,,2,10,Account_Code,JSAMPLE,Start_Date,2001302,Shift,2,System_ID,PT71,Work_ID,PROD,DB2_System_ID,PT71,Connection_Name,SERVER,Plan_name,DISTSERV,Authorization_ID,JSAMPLE,Correlation_ID,Program,08,ZZ33,425,ZZ35,2983,ZZ36,58229,ZZ32,135.39,ZZ34,211.5,ZZ37,101.68,ZZ38,123.02,Num_Rcds,425");

            DisplayCSRRecord(oCSR);

            Console.WriteLine("***Stop CSR Record testing...");
            Console.WriteLine();
        }

        private static void TestCSRReader()
        {
            Console.WriteLine("***Start CSR Parser testing...");

            CSRReader csr = new CSRReader();
            try
            {
                csr.FileOpen(@"E:\WorkArea\csrparse\Sample.txt");
            }
            catch
            {
                Console.WriteLine("Unable to open input file...");
                return;
            }

            // FileAtEnd is checked before each advance, and CurrentCSRRecord is read only after
            // FileMoveNext.
            while (! csr.FileAtEnd)
            {
                csr.FileMoveNext();

                // process record
                DisplayCSRRecord(csr.CurrentCSRRecord);
            }
            csr.FileClose();

            Console.WriteLine("***Stop CSR Parser testing...");
        }

        private static void TestCSRWriter()
        {
			Console.WriteLine("***Start CSR Writer testing...");

            CSRReader csr = new CSRReader();
            CSRWriter wtr = new CSRWriter();
            try
            {
                csr.FileOpen(@"E:\WorkArea\csrparse\Sample.txt");
            }
            catch
            {
                Console.WriteLine("Unable to open input file...");
                return;
            }
            try
            {
                // The output is opened only after the input has opened, so any early exit has at
                // most the input to close.
                wtr.FileOpen(@"E:\WorkArea\csrparse\SampleOut.txt", false);
            }
            catch
            {
                Console.WriteLine("Unable to open output file...");
                // The input opened before the output failed, so it is closed first.
                csr.FileClose();
                return;
            }

            while (! csr.FileAtEnd)
            {
                csr.FileMoveNext();

                // process record
                wtr.WriteCSRRecord (csr.CurrentCSRRecord);
            }

            // Both files are closed only on the normal path; an exception inside the loop leaves
            // them open.
            csr.FileClose();
            wtr.FileClose();

			Console.WriteLine("***Stop CSR Writer testing...");
        }

        private static void DisplayCSRRecord (CSRRecord csr)
        {
            Console.WriteLine ("\tCSR Record");
            Console.WriteLine ("\t\tRecord Header:   '{0}'", csr.RecordHeader);
            // Both times use the same fixed pattern, for example 20011029 20:40:47, so start and
            // end line up.
            Console.WriteLine ("\t\tDate/Time Start: {0}", csr.DateStart.ToString("yyyyMMdd HH:mm:ss"));
            Console.WriteLine ("\t\tDate/Time End:   {0}", csr.DateEnd.ToString("yyyyMMdd HH:mm:ss"));
            Console.WriteLine ("\t\tRecord Header:   '{0}'", csr.ShiftCode);
            Console.WriteLine ("\t\tIdentifers ({0}):", csr.Identifiers.Count);
            // Identifiers and Resources are read by index from 0 to Count - 1; an empty collection
            // prints only its heading with a count of 0.
            for (int i = 0; i < csr.Identifiers.Count; i++)
            {
                CSRIdentifier id = csr.Identifiers.Item(i);
                Console.WriteLine ("\t\t  Name='{0}', Value='{1}'", id.Name, id.Value);
            }
            Console.WriteLine ("\t\tResources ({0}):", csr.Resources.Count);
            for (int i = 0; i < csr.Resources.Count; i++)
            {
                CSRResource r = csr.Resources.Item(i);
                Console.WriteLine ("\t\t  RateCode='{0}', Value='{1}'", r.RateCode, r.Value);
            }
        }
    }
}
