/*
 * Holds one default setting as a program name, an item name and a value, all strings;
 * JobFileParser fills these from Defaults elements and traceShowJobs prints them as
 * program.name=value.
 */
namespace BRABEVIO.Process.JobRunner
{
	/// <summary>
	/// Implements a simple data object for holding the default program parameter name-value pair
	/// </summary>
	public class DefaultItem
	{
		public DefaultItem()
		{
		}
		public DefaultItem(string programName) : this(programName,"","")
		{
		}
		public DefaultItem(string programName, string itemName) : this(programName,itemName,"")
		{
		}
		/// <summary>
		/// The shorter constructors pass empty strings for omitted arguments; ProgramName is null
		/// when ParseDefaults reads an attribute set directly on a Defaults element.
		/// </summary>
		public DefaultItem(string programName, string itemName, string itemValue) 
		{ 
			this.programNameValue = programName;
			this.nameValue = itemName;
			this.valueValue = itemValue;
		}

		private string nameValue="";
		public string Name
		{
			get { return nameValue;	}
			set { nameValue = value; }
		}

		private string programNameValue="";
		public string ProgramName
		{
			get	{ return programNameValue; }
			set { programNameValue = value; }
		}

		private string valueValue="";
		public string Value
		{
			get { return valueValue; }
			set { valueValue = value; }
		}
	}
}
