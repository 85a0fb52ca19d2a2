using System;
using System.Collections;
using System.Collections.Specialized;

namespace BRABEVIO.Process.Interfaces
{
	/// <summary>
	/// One set of name/value strings, kept in the order they were added. Names are matched
	/// ignoring case.
	/// </summary>
	public class ParameterItem : OrderedDictionary
	{
		public ParameterItem() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public ParameterItem(string name, string value) : this()
		{
			Add(name, value);
		}

		public void Add(string name, string value)
		{
			base.Add(name, value);
		}

		public string this[string name]
		{
			get { return (string)base[name]; }
			set { base[name] = value; }
		}
	}

	/// <summary>
	/// The parameter sets of a step, or the framework arguments of a step runner. Where a name
	/// stands in more than one set, the set added last wins.
	/// </summary>
	public class ParameterItems : CollectionBase
	{
		public void Add(ParameterItem item)
		{
			List.Add(item);
		}

		/// <summary>
		/// Adds the set of one child element of Parameters; it is kept as any other set.
		/// </summary>
		public void Add(ParameterItem item, bool childSet)
		{
			List.Add(item);
		}

		public ParameterItem Item(int index)
		{
			return (ParameterItem)List[index];
		}

		public bool Exists(string name)
		{
			return GetSingleValue(name) != null;
		}

		public string GetSingleValue(string name)
		{
			return GetSingleValue(name, null);
		}

		public string GetSingleValue(string name, string defaultValue)
		{
			for (int i = List.Count - 1; i >= 0; i--)
			{
				if (Item(i).Contains(name))
					return Item(i)[name];
			}
			return defaultValue;
		}

		public bool GetSingleValueBoolean(string name)
		{
			return GetSingleValueBoolean(name, false);
		}

		/// <summary>
		/// "true" or "yes" in any case is true; any other value is false.
		/// </summary>
		public bool GetSingleValueBoolean(string name, bool defaultValue)
		{
			string value = GetSingleValue(name);
			if (value == null)
				return defaultValue;
			return value.ToLower() == "true" || value.ToLower() == "yes";
		}

		/// <summary>
		/// The sets that hold the name, e.g. every "from" set of a file transfer step
		/// </summary>
		public ParameterItems GetMatching(string name)
		{
			ParameterItems matching = new ParameterItems();
			foreach (ParameterItem item in List)
			{
				if (item.Contains(name))
					matching.Add(item);
			}
			return matching;
		}

		/// <summary>
		/// The LogDate parameter: yyyyMMdd or a date keyword
		/// </summary>
		public string StdParamLogDate
		{
			get { return GetSingleValue("LogDate"); }
		}
	}
}
