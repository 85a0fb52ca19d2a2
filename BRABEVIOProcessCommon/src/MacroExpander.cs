namespace BRABEVIO.ProcessCommon
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using BRABEVIO.ProcessCommon.Date;


  /// <summary> Expands macros in strings using user macros, environment variables and date keywords.</summary>
  public class MacroExpander
	{
    #region Class Members

    /// <summary>
    /// The environment is captured once when the type initializes. Later environment changes are
    /// not seen.
    /// </summary>
    private static ListDictionary m_envMacros = null;
    private static ListDictionary m_usrMacros = null;

    #endregion

    #region Constructors and Destructors

    // force declaration of properties using MacroExpander.Property
    private MacroExpander() {}
    

    /// <summary> Initializes environment macros to apply in BOTH local and shared contexts.</summary>
    static MacroExpander()
    {
      // add environment parameters
      m_envMacros = new ListDictionary();
      // User macros are kept separate and are looked up before environment variables, so a user
      // macro overrides an environment variable of the same name.
      m_usrMacros = new ListDictionary();

      // add all environment variables
      foreach( DictionaryEntry de in Environment.GetEnvironmentVariables() ) 
      {
        // Keys are lower-cased to make lookup case-insensitive. Variables differing only in case
        // would make Add throw.
        m_envMacros.Add(de.Key.ToString().ToLower(), de.Value.ToString());
      }
    }

    #endregion

    #region Public Methods

    ///<summary>Clears current macro list</summary>    
    public static void Clear() { m_usrMacros.Clear(); }


    /// <summary> Adds new macro or replaces existing one if it exists.  Macro names are stored in lower-case.</summary>
    /// <param name="macroName"> Macro name.</param>
    /// <param name="macroValue"> Macro value.</param>
    public static void AddMacro(string macroName, string macroValue) 
    {
      // Names are lower-cased so AddMacro("X") and AddMacro("x") refer to the same macro.
      string lcaseMacroName = macroName.ToLower();

      if (m_usrMacros.Contains(lcaseMacroName))
        m_usrMacros[lcaseMacroName] = macroValue;
      else
        m_usrMacros.Add(lcaseMacroName, macroValue);    
    }


    /// <summary> Returns string with macros expanded - macros are case insensitive and
    /// enclosed in percent (%) characters.  
    /// <example>string icsMachineList = MacroExpander.ExpandMacroString(@"%IcsMachineName% %localtest%");</example>    
    /// Environment variable macros can be used, as well.    
    /// </summary>    
    /// <param name="strToExpand"> String with encapsulated macro **to expand.**</param>
    /// <returns> Fully-expanded string.</returns>        
    public static string ExpandMacroString(string strToExpand)
    {
      bool done = false;

      // Positions are searched in the original string while replacements go into the copy, so a
      // value containing % is never expanded again.
      string expanded = strToExpand;

      // adjust if multiple macros exist - flag macros are case insensitive

      // this is the position of the percent char (so we don't continue to look for more % chars)
      int posStartLast = 0;

      // this is the position to start looking for the next parameter (should always skip
      // over at least one % so it is ok to start where we ended last time)
      int posStartCurrent = 0;
    
      if (strToExpand != null) 
      {
        do
        {
          done = true;

          // walk all macros within string
          posStartCurrent = strToExpand.IndexOf('%', posStartLast);
          int posEndCurrent = -1;
          if (posStartCurrent >= 0) 
          {
            // start looking for end macro after this macro
            posStartCurrent++;

            // find end macro
            posEndCurrent = strToExpand.IndexOf('%', posStartCurrent);

            // A lone % with no closing % ends the loop and is left in place.
            if (posEndCurrent > 0) 
            {
              // start looking for another macro after this one - 
              // becomes start because the current end can't possibly
              // be the start of a new macro within this range
              posStartLast = posEndCurrent+1;

              // step back to the last character of the macro name
              posEndCurrent--;

              // keep looking unless this is the end of the string
              done = posStartLast >= strToExpand.Length;
        
              // grab macro value using keyword...
              string currentMacroName = strToExpand.Substring(posStartCurrent, 
                  (posEndCurrent-posStartCurrent)+1);
              // Replace matches the text as written, so each differently cased spelling is
              // replaced on its own pass.
              string searchMacroName = currentMacroName.ToLower();

				      if (m_usrMacros.Contains(searchMacroName))
				      {
          		  expanded = expanded.Replace(
                  @"%"+currentMacroName+@"%", m_usrMacros[searchMacroName].ToString());
				      }
              else if (m_envMacros.Contains(searchMacroName)) 
              {
                expanded = expanded.Replace(
                  @"%"+currentMacroName+@"%", m_envMacros[searchMacroName].ToString());
              } 
              else
              {
                // determine whether this is a valid ProcessCommon.Date quantum?
                // check for _start/_end - this is a valid prefix, and need to be stripped
                // to determine the quantum...
                // okay to reinitialize searchMacroName...
                searchMacroName = searchMacroName.ToLower();
                bool quantaToDetermineIsTheStart = false;
                if (searchMacroName.EndsWith("_start")) 
                {
                  searchMacroName = searchMacroName.Substring(0, searchMacroName.Length-6);
                  // "%LogDate_start%" first expands %LogDate% to its value, and that value is then
                  // checked as a date keyword.
                  if (searchMacroName == "logdate") 
                      searchMacroName = MacroExpander.ExpandMacroString(@"%LogDate%");
                  quantaToDetermineIsTheStart = true;
                }
                else if (searchMacroName.EndsWith("_end")) 
                {
                  searchMacroName = searchMacroName.Substring(0, searchMacroName.Length-4);
                  if (searchMacroName == "logdate") 
                      searchMacroName = MacroExpander.ExpandMacroString(@"%LogDate%");
                  quantaToDetermineIsTheStart = false;
                }

                // check to see whether BRABEVIODate understands the given keyword
                // BRABEVIODate static object will do the checking for us...
                if (BRABEVIODate.IsValidKeyword(searchMacroName)) 
                {
                  // _start maps to the first day of the period and _end, or no suffix, to the last
                  // day, both written as YYYYMMDD.
                  if (quantaToDetermineIsTheStart)
                  {
                    expanded = expanded.Replace(
                      @"%"+currentMacroName+@"%", BRABEVIODate.ConvertDateToYYYYMMDD(
                        BRABEVIODate.GetDateStartFromKeyword(searchMacroName)));
                  }
                  else
                  {
                    expanded = expanded.Replace(
                      @"%"+currentMacroName+@"%", BRABEVIODate.ConvertDateToYYYYMMDD(
                        BRABEVIODate.GetDateEndFromKeyword(searchMacroName)));
                  }
                } 
                else 
                {
                  // sanity check - set it to itself; only %LogDate_start% and %LogDate_end% take
                  // the LogDate value, a plain yyyyMMdd date
                  expanded = expanded.Replace(
                    @"%"+currentMacroName+@"%",(currentMacroName.ToLower() == "logdate_start" || currentMacroName.ToLower() == "logdate_end") ? searchMacroName : @"%"+currentMacroName+@"%");                  
                }
              } // else of if we have it in a list
            } // if more parameters exist
          } // if there was another parameter
        } while (!done);
      } // if it has to expand

      return(expanded);
    }

    #endregion
  }
}
