namespace BRABEVIO.ProcessCommon.MachineList
{
	using System;
	using System.DirectoryServices;


	/// <summary>
	/// Summary description for DomainMachineList.
	/// </summary>
	public class DomainMachineNameListADSI : System.Collections.CollectionBase, IDomainMachineNameList
	{
		/// <summary>
		/// Entries are stored untyped, and Item casts back to string.
		/// </summary>
		public void Add(string item) 
		{
			List.Add(item); 
		}
		public string Item(int index) 
		{
			return (string)List[index]; 
		}

		public void RefreshList()
		{
			// This uses a fixed default domain name.
			this.RefreshList("DORLADOR");
		}

		public void RefreshList(string domainName)
		{
			// clear temp list
			Clear();

			try
			{
				// search domain for all computers
				// The WinNT provider lists the domain's children, and the schema filter keeps only
				// computer objects.
				using (DirectoryEntry root = new DirectoryEntry("WinNT://"+domainName+""))
				{
					DirectoryEntries processors = root.Children;
					processors.SchemaFilter.Add("computer");

					// load temp list with all names; each entry's directory handle is released
					foreach (DirectoryEntry child in processors)
						using (child) Add(child.Name);
				}

			}
			catch(Exception ex)
			{	
				// remove any names from the list because we are starting over
				Clear();

				// send error back to caller
				throw ex;
			}
		}
	}
}
