using System;
using System.Collections;
using System.Configuration;
using System.IO;

namespace BRABEVIO.ProcessCommon
{
	/// <summary>
	/// Information about this installation: its location and its data sources.
	/// </summary>
	public sealed class BRABEVIOInfo
	{
		private BRABEVIOInfo()
		{
		}

		/// <summary>
		/// Installation settings
		/// </summary>
		public sealed class Admin
		{
			private Admin()
			{
			}

			/// <summary>
			/// The folder above the one that holds the running program, e.g. the install
			/// folder for "&lt;install&gt;\Process Engine\JobRunner.exe"
			/// </summary>
			public static string InstallLocation
			{
				get { return Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, '\\')).FullName; }
			}
		}

		/// <summary>
		/// A data source defined in the program's config file: appSettings key
		/// "DataSource.&lt;id&gt;", value "DSN=...;UID=...;PWD=...;&lt;more pairs&gt;".
		/// </summary>
		public class DataSource
		{
			private string id;
			private string dsnName = null;
			private string dsnUID = null;
			private string dsnPWD = null;
			private string dsnParameters = null;
			private string connectionString = null;

			public DataSource(string id)
			{
				this.id = id;
			}

			/// <summary>
			/// Reads the definition from the config file; an undefined id leaves every value null.
			/// </summary>
			public void RefreshDataSourceInfo()
			{
				dsnName = dsnUID = dsnPWD = dsnParameters = null;
				connectionString = (id == null || id.Length == 0) ? null : ConfigurationSettings.AppSettings["DataSource." + id];
				if (connectionString == null)
					return;

				dsnParameters = "";
				foreach (DictionaryEntry pair in KeywordValueParser.Parse(connectionString))
				{
					string key = pair.Key.ToString();
					if (key.ToUpper() == "DSN")
						dsnName = pair.Value.ToString();
					else if (key.ToUpper() == "UID")
						dsnUID = pair.Value.ToString();
					else if (key.ToUpper() == "PWD")
						dsnPWD = pair.Value.ToString();
					else if (key.Length > 0)
						dsnParameters += key + "=" + pair.Value + ";";
				}
			}

			/// <summary>
			/// Throws when the id is not defined or names no DSN
			/// </summary>
			public void CheckIfValid()
			{
				if (connectionString == null)
					throw new ConfigurationException("The data source '" + id + "' is not defined");
				if (dsnName == null || dsnName.Length == 0)
					throw new ConfigurationException("The data source '" + id + "' names no DSN");
			}

			public string DsnName
			{
				get { return dsnName; }
			}

			public string DsnUID
			{
				get { return dsnUID; }
			}

			public string DsnPWD
			{
				get { return dsnPWD; }
			}

			public string DsnParameters
			{
				get { return dsnParameters; }
			}

			public string ConnectionString
			{
				get { return connectionString; }
			}
		}
	}
}
