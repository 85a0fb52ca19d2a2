/*
 * A named identifier value on a record; Clone builds a new instance with the same name and value
 * strings, so later property changes on either copy don't affect the other.
 */
using System;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// Summary description for CSRIdentifier.
	/// </summary>
	public class CSRIdentifier : ICloneable
	{
		public CSRIdentifier() {	}
		/// <summary>
		/// Name is used as the key when the identifier is added to a CSRIdentifierCollection.
		/// </summary>
		public CSRIdentifier(string identName, string identValue)
		{
			_name = identName;
			_value = identValue;
		}
		private string						_name = null;
		private string						_value = null;

		public string Name
		{
			set { _name = value; }
			get { return _name; }
		}
		public string Value
		{
			set { _value = value; }
			get { return _value; }
		}

		//*********************************************************************
		//	ICloneable
		//*************************************************************************

		public object Clone()
		{
			return new CSRIdentifier(Name, Value);
		}
	}
}
