/*
 * Ordered collection of CSRResource entries keyed by rate code; Clone produces a deep copy by
 * cloning each resource in index order.
 */
using System;
using System.Collections.Specialized;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// Summary description for CSRResourceCollection.
	/// </summary>
	public class CSRResourceCollection : NameObjectCollectionBase, ICloneable
	{
		/// <summary>
		/// Keyed by RateCode; a repeated rate code is stored as another entry rather than replacing
		/// the first.
		/// </summary>
		public void Add(CSRResource csrResource)
		{
			BaseAdd(csrResource.RateCode, csrResource);
		}

		public void Clear()
		{
			while (Count > 0)
			{
				BaseRemoveAt(0);
			}
			BaseClear();
		}

		/// <summary>
		/// An out-of-range index returns null instead of throwing.
		/// </summary>
		public CSRResource Item(int idx)
		{
			if ((idx < 0) || (idx >= Count)) {
				return null;
			} else {
				return (CSRResource) BaseGet(idx);
			}
		}

		//*************************************************************************
		//	ICloneable
		//*************************************************************************

		public object Clone()
		{
			// Item never returns null inside this loop because idx stays below Count.
			CSRResourceCollection newCollection = new CSRResourceCollection();
			for (int idx = 0; idx < Count; idx++)
			{
				newCollection.Add((CSRResource) Item(idx).Clone());
			}
			
			return newCollection;
		}
	}
}
