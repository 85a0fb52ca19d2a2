using System;

namespace BRABEVIO.ProcessCommon.MachineList
{
	/// <summary>
	/// Summary description for UnitTest.
	/// </summary>
	public class UnitTest
	{
		/// <summary>
		/// Console entry point that runs both machine list implementations against the default
		/// domain.
		/// </summary>
		public static void Main()
		{
            UnitTest.TestMachineList();         
		}

		private static void TestMachineList()
		{
			Console.WriteLine("***Start MACHINE LIST testing...");

			// Both classes are driven through IDomainMachineNameList, so the output can be
			// compared side by side.
			IDomainMachineNameList machlist = null;

			// for each machine list implementation...
			for (int i = 0; i < 2; i++)
			{
				if (i == 0) 
				{
					Console.WriteLine("\tMachine List - Win32API");
					machlist = new DomainMachineNameListWin32();
				}
				else if (i == 1)
				{
					Console.WriteLine("\tMachine List - ADSI");
					machlist = new DomainMachineNameListADSI();
				}

				// refresh list
                Console.Write("\t\tRefreshing list...");
				// Both lists rethrow on failure, which ends the test.
				machlist.RefreshList();

                // print list
                Console.WriteLine("done.");
				// The count comes from the CollectionBase's ICollection rather than from the
				// interface.
				Console.WriteLine("\t\tFound {0} machines:", ((System.Collections.ICollection)machlist).Count );
				for (int j = 0; j < ((System.Collections.ICollection)machlist).Count; j++)
					Console.WriteLine("\t\t\tMachine #{0} - '{1}'", j, machlist.Item(j).ToString());
				
				// add blank line between lists
				Console.WriteLine();
			}
			
			// The blank line written after each list separates their output.
			Console.WriteLine("***Stop MACHINE LIST testing...");
			Console.WriteLine("");
		}
	}
}
