// Stand-in for CBrabevioCBSLoad, the product's database load engine in its admin component
// (interop assembly InteropBRABEVIOAdminLib), with only the members StepRunComDBLoad (009)
// calls. A plain stand-in: it writes to no database. A load reads the named file and counts its
// lines as the records loaded. Within one load group, a second load of the same file name and
// type raises the matching duplicate event (summary for cbsltStatement, detail for the two
// detail types; ident loads have none); a handler that sets CancelFlag cancels that load. The
// stand-in reads no record fields, so the events carry no period or source.
using System;
using System.Collections.Generic;
using System.IO;

namespace InteropBRABEVIOAdminLib
{
	public enum EAdminCBSLoadTypes
	{
		cbsltStatement = 1,
		cbsltAccountDetail = 2,
		cbsltEPSDetail = 3,
		cbsltIdent = 4
	}

	public delegate void __CBrabevioCBSLoad_SummaryDuplicateDataEventHandler(DateTime StartDate, DateTime EndDate, string SourceSystem, ref bool CancelFlag);
	public delegate void __CBrabevioCBSLoad_DetailDuplicateDataEventHandler(DateTime StartDate, DateTime EndDate, string AccountCode, ref bool CancelFlag);

	public class CBrabevioCBSLoad
	{
		private readonly HashSet<string> loadedInGroup = new HashSet<string>();

		public event __CBrabevioCBSLoad_SummaryDuplicateDataEventHandler SummaryDuplicateData;
		public event __CBrabevioCBSLoad_DetailDuplicateDataEventHandler DetailDuplicateData;

		public string FileName { get; set; }
		public bool UseBulkLoad { get; set; }
		public int RecsLoadedCount { get; private set; }
		public string LastErrorMessage { get; private set; }

		public bool LoadGroupBegin()
		{
			loadedInGroup.Clear();
			return true;
		}

		public void LoadGroupEnd()
		{
			loadedInGroup.Clear();
		}

		public bool LoadFileFromCBS(EAdminCBSLoadTypes LoadType)
		{
			RecsLoadedCount = 0;
			LastErrorMessage = "";
			string key = LoadType + "|" + FileName;

			if (loadedInGroup.Contains(key))
			{
				bool cancel = false;
				if (LoadType == EAdminCBSLoadTypes.cbsltStatement)
				{
					if (SummaryDuplicateData != null)
						SummaryDuplicateData(DateTime.MinValue, DateTime.MinValue, "", ref cancel);
				}
				else if (LoadType != EAdminCBSLoadTypes.cbsltIdent)
				{
					if (DetailDuplicateData != null)
						DetailDuplicateData(DateTime.MinValue, DateTime.MinValue, "", ref cancel);
				}
				if (cancel)
				{
					LastErrorMessage = "Load cancelled: " + FileName + " duplicates data already loaded in this load group.";
					return false;
				}
			}

			try
			{
				RecsLoadedCount = File.ReadAllLines(FileName).Length;
			}
			catch (Exception e)
			{
				LastErrorMessage = e.Message;
				return false;
			}
			loadedInGroup.Add(key);
			return true;
		}
	}
}
