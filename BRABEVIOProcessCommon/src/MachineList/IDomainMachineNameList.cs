using System.Collections;

namespace BRABEVIO.ProcessCommon.MachineList
{
    /// <summary>
    /// IDomainMachineNameList is the interface for a collection of machine names in a domain
    /// </summary>
    public interface IDomainMachineNameList : System.Collections.IList
	{
        /// <summary>
        /// Returns the name as a string, beside the object indexer inherited from IList.
        /// </summary>
        string Item(int index);
        void Add(string item);
        void RefreshList();
        void RefreshList(string domainName);
    }
}
