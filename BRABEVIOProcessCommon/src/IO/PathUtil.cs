namespace BRABEVIO.ProcessCommon.IO
{
	using System;
	using System.IO;


	/// <summary>
	/// Summary description for PathUtil.
	/// </summary>
  public sealed class PathUtil
  {
    /// <summary>  Returns the number of levels in the share part of the path (i.e. LAN only). </summary>    
    /// <param name="pathValue">Path to parse</param>    
    /// <remarks>  Results per example:.
    ///     "\\\\Machine\\Drive$\\Folder001\\Folder002"   result=2.
    ///     "\\\\Machine\\Drive$\\Folder001"              result=1.
    ///     "\\\\Machine\\Drive$"                         result=0.
    ///     "\\\\Machine\\Drive$\\"                       result=1.
    ///     "\\\\Machine\\"                               result=1.
    ///     "C:\\"                                        result=0.
    ///     "C:\\Folder001"                               result=1.
    ///     "C:\\Folder001\\Folder002"                    result=2.
    ///     "C:\\Folder001\\Folder002\\Folder003"         result=3.
    ///     "C:"                                          result=0.
    ///     "C"                                           result=0.
    /// 
    /// If the shared path contains the server and share name, the number of levels 
    /// excludes those two fields because they are required (aka, if a server is being referenced, 
    /// there must be a server and a share name).
    /// 
    /// When used as a value for {numLevelsBackup}, the value should be plus '1' from the return value 
    /// because it is already determined by BRABEVIO so they don't have to keep track of the server/common 
    /// name when entering the value.
    /// . </remarks>
    public static int NumLevels(string pathValue)
    {
      // IO volume separator
      char volumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;

      // a path can't possibly contain any levels if there aren't at least two characters
      if (pathValue.Length < 2) return 0;

      // if path contains local mount point as second char
      // then only two cases (with/without folder levels)
      if (pathValue[1] == volumeSeparatorChar)
      {
        // path contains only "C:"
        if (pathValue.Length == 2) return 0;

        // path contains only "C:\"
        if ((pathValue.Length == 3) && (pathValue[2] == '\\')) return 0;

        // path contains folder levels


        // trim off local mount point
        if (pathValue.StartsWith("\\\\")) pathValue = pathValue.Substring(2, pathValue.Length-2);
        else if ((pathValue.Length >= 2) && (pathValue[1] == ':')) pathValue = pathValue.Substring(2, pathValue.Length-2);

        // trim off leading slash (if it exists)
        if (pathValue.StartsWith(@"\")) pathValue = pathValue.Substring(1, pathValue.Length-1);


        // find folder levels
        int nPos = 0;
        // A path past "C:\" has at least one folder, so counting starts at 1 and each further
        // backslash adds a level, e.g. "Folder001\Folder002" gives 2.
        int nLevelCount = 1;
        while (true)
        {
          nPos = pathValue.IndexOf(@"\", nPos);
          // IndexOf returns -1 when no more separators exist. A separator at index 0 cannot occur
          // here because the leading slash was trimmed.
          if (nPos <= 0)
          {
            // A trailing backslash counts as one more level, so "C:\Folder001\" returns 2.
            return nLevelCount;
          }

          nLevelCount++;
          nPos++;
        }
      }
      else if (pathValue.StartsWith(@"\\"))
      {
        // share name starts at index 3 so find first folder level 
        int nEndShareName = pathValue.IndexOf(@"\", 3);

        // path contains only '\\machine'
        if (nEndShareName < 0) 
        { 
          // Neither branch applies to "\\machine" without a share separator, so it returns 0
          // directly.
          return 0; 
        } 
        else if (nEndShareName+1 < pathValue.Length)  
        {
          // IO path contains only '\\machine\sharename' or '\\machine\sharename\'
          int nEndFolder001 = pathValue.IndexOf(@"\", nEndShareName+1);
          // "\\machine\share" with no folder after it has zero levels.
          if (nEndFolder001 < 0) return 0; // since the string had characters beyond, '0' will be the valid value
          else if (nEndFolder001+1 >= pathValue.Length) return 1; // since there were no characters after '\', '1' will be the valid value

          int nIndex = nEndFolder001+1;
          // At least one folder follows the share, and each further backslash adds one, so
          // "\\M\D$\F1\F2" returns 2.
          int nLevelCount = 1;
          while (true)
          {
            nIndex = pathValue.IndexOf(@"\", nIndex);
            // The index never reaches 0 here, so only -1 ends the loop.
            if (nIndex <= 0)
            {
              return nLevelCount;
            }

            nLevelCount++;
            nIndex++;
          }	
        }
      }
      
      // This is reached for "\\machine\" (the separator is the last character), for relative paths
      // without a drive, and for any other single-segment input.
      return 1;    
    }
  }
}
