using System;
using System.Collections;

namespace BRABEVIO.Process.JobRunner
{
	/// <summary>
	/// Typed wrapper over CollectionBase; Item and Remove throw ArgumentOutOfRangeException for an
	/// index outside 0..Count-1.
	/// </summary>
	public class DefaultItemCollection : CollectionBase
	{
		/// <summary>
		/// Items keep insertion order, which is the order the parser met the attributes in the job
		/// file.
		/// </summary>
		public DefaultItem Item(int Index) 
		{
			// The appropriate item is retrieved from the List object and
			// explicitly cast to the DefaultItem type, then returned to the 
			// caller.
			return (DefaultItem) List[Index];
		}

		public void Add(DefaultItem cp)
		{
			// Use the list's Add method to append the new item to the
			// internal list. Because the cp parameter is strongly typed
			// as a DefaultItem object, only DefaultItem objects can be added to 
			// this collection. Attempts to add any other data type will
			// generate a compiler error.
			List.Add(cp);
		}

		public void Remove(int index)
		{
			// Use the List's RemoveAt method to delete the item
			// at the supplied index. 
			List.RemoveAt(index);
		}
	}
}
