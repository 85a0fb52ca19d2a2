namespace BRABEVIO.ProcessCommon
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;


  /// <summary> Matches keyword/value pairs.  Values can be in single quotes. </summary> 
  public sealed class KeywordValueParser
  {
    private KeywordValueParser() {}


    /// <summary>  Parses keyword/value.
    /// <para>  Values can be single-quoted (which is valuable for {baseFilename} values, particularly.</para>.
    /// <example> 
    /// string kvps = @"keyword1=value2;keyword2=value2; keyword 3 = value3; keyword 4 = 'value4'; keyword5='value5'";
    /// IDictionary dictionary = null;
    /// dictionary = BRABEVIO.ProcessCommon.KeywordValueParser.Parse(kvps);
    /// foreach (object o in dictionary.Keys)
    /// {
    ///   Console.WriteLine(@"{0}='{1}'", o.ToString(), dictionary[o]);
    /// }
    /// </example>. </summary>   
    /// <param name="kwv"> Keyword value pair.</param> 
    /// <returns> An IDictionary containing the parsed keyword=value pairs.</returns> 
    public static IDictionary Parse(string kwv)
    {
      // ListDictionary keeps keys in insertion order. A repeated key makes Add throw
      // ArgumentException.
      IDictionary hash = new ListDictionary();
      
      // index into the string
      int pos = 0;

      int start = 0;
      int count = 0;
      // Each pass reads one key, then one value. An input with no "=" yields the whole remainder
      // as key and an empty value.
      while (pos<kwv.Length)
      {
        // throw out white space
        while ((pos<kwv.Length) && (char.IsWhiteSpace(kwv[pos]))) pos++;

        start = pos;
        count = 0;
        while (pos<kwv.Length)
        {
          // The post-increment skips the '=' so value parsing starts after it.
          if (kwv[pos++] == '=') break;
          count++;
        }

        // Keys are trimmed on both sides, so "keyword 3 = value3" gives key "keyword 3".
        string key = kwv.Substring(start, count).Trim();

        // throw out white space before the value
        while ((pos<kwv.Length) && (char.IsWhiteSpace(kwv[pos]))) pos++;

        start = pos;
        count = 0;
        while (pos<kwv.Length)
        {
          // A ';' always ends the value, even inside quotes, so quoted values cannot contain ';'.
          if (kwv[pos++] == ';') break;
          count++;
        }

        // Trailing spaces before ';' stay in the value. Only leading ones were skipped.
        string value = kwv.Substring(start, count);

        // Only one quote is stripped from each end, independently, so "'a" becomes "a".
        if (key.StartsWith(@"'")) key = key.Substring(1, key.Length-1);
        if (key.EndsWith(@"'")) key = key.Substring(0, key.Length-1);
        if (value.StartsWith(@"'")) value = value.Substring(1, value.Length-1);
        if (value.EndsWith(@"'")) value = value.Substring(0, value.Length-1);

        hash.Add(key, value);
      }
      
      return hash;
    }
  }
}
