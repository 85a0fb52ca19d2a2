/*
 * Ordered collection of CSRIdentifier entries keyed by name; Clone produces a deep copy by cloning
 * each identifier in index order.
 */
using System;
using System.Collections.Specialized;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// Summary description for CSRIdentifierCollecdtion.
	/// </summary>
	public class CSRIdentifierCollection : NameObjectCollectionBase, ICloneable
	{
		/// <summary>
		/// NameObjectCollectionBase accepts a repeated key, so duplicate names are all kept and a
		/// lookup by name would find the first.
		/// </summary>
		public void Add(CSRIdentifier csrIdent)
		{
			BaseAdd(csrIdent.Name, csrIdent);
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
		/// No range check here; an out-of-range index raises the base class's exception, unlike
		/// CSRResourceCollection, which returns null.
		/// </summary>
		public CSRIdentifier Item(int idx)
		{
			return (CSRIdentifier) BaseGet(idx);
		}

		//*************************************************************************
		//	ICloneable
		//*************************************************************************

		public object Clone()
		{
			// Copying item by item through Add keeps the original order and keys.
			CSRIdentifierCollection newCollection = new CSRIdentifierCollection();
			for (int idx = 0; idx < Count; idx++)
			{
				newCollection.Add((CSRIdentifier) Item(idx).Clone());
			}
			
			return newCollection;
		}
	}
}
