using System;
using System.Collections;

namespace BRABEVIO.Process.JobRunner
{
	/// <summary>
	/// Typed wrapper over CollectionBase; Item and Remove throw ArgumentOutOfRangeException for an
	/// index outside 0..Count-1.
	/// </summary>
	public class ExternalFileGeneratorCollection : CollectionBase
	{
		/// <summary>
		/// Generators are returned in the order they appear under the step.
		/// </summary>
		public ExternalFileGenerator Item(int Index) 
		{
			// The appropriate item is retrieved from the List object and
			// explicitly cast to the ExternalFileGenerator type, then returned to the 
			// caller.
			return (ExternalFileGenerator) List[Index];
		}

		public void Add(ExternalFileGenerator cp)
		{
			// Use the list's Add method to append the new item to the
			// internal list. Because the cp parameter is strongly typed
			// as an ExternalFileGenerator object, only ExternalFileGenerator objects can be added to 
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
