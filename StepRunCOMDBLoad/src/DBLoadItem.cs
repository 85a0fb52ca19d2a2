using System;

namespace BRABEVIO.Process.StepRunners
{
    class DBLoadItem
    {
        /// <summary>
        /// Chains to the two-argument constructor with empty strings, so neither field starts out
        /// null.
        /// </summary>
        public DBLoadItem() : this("","") { }

        private string m_loadType = "";
        private string m_loadFilename = "";

        public DBLoadItem(string loadType, string loadFilename)
        {
            // Stores the type as given, bypassing the LoadType setter, so its casing is not
            // normalized and an unknown type is not rejected.
            m_loadType = loadType;
            if (m_loadFilename != null)
            {
                m_loadFilename = loadFilename;
            }
        }
        /// <summary>
        /// Case-insensitive check against the same four types the LoadType setter accepts; a null
        /// argument throws from ToLower.
        /// </summary>
        public static bool IsValidLoadType(string loadType)
        {
            string type = loadType.ToLower();
            if (type == "summary" || type == "acctdetail" || type == "billdetail" || type == "ident")
            {
                return true;
            }
            return false;
        }

        public string LoadType
        {
            get { return m_loadType; }
            set {
                // Matching ignores case, and the stored value gets fixed casing, e.g. "ACCTDETAIL"
                // becomes "AcctDetail".
                string type = value.ToLower();
                if (type == "summary")
                {
                    m_loadType = "Summary";
                    // A default filename is applied only when LoadFilename is null; an empty
                    // string does not count.
                    if (LoadFilename == null) LoadFilename = "Summary.txt";
                }
                else if (type == "acctdetail")
                {
                    m_loadType = "AcctDetail";
                    if (LoadFilename == null) LoadFilename = "AcctDetail.txt";
                }
                else if (type == "billdetail")
                {
                    m_loadType = "BillDetail";
                    if (LoadFilename == null) LoadFilename = "BillDetail.txt";
                }
                else if (type == "ident")
                {
                    m_loadType = "Ident";
                    if (LoadFilename == null) LoadFilename = "Ident.txt";
                }
                else
                {
                    // Any other value throws and leaves the previous type unchanged.
                    throw new Exception("Invalid load type: " + value + "'");
                }
            }
        }
        public string LoadFilename
        {
            get { return m_loadFilename; }
            set { m_loadFilename = value; }
        }
    }
}
