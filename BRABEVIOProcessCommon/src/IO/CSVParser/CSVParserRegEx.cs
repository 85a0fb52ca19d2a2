using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace BRABEVIO.ProcessCommon.IO.CSVParser
{
	/// <summary>
	/// Implementation of an <see cref="ICSVParser"/> based on parsing CSV
	/// text file using Regular Expressions.
	/// </summary>
	public class CSVParserRegEx : ICSVParser
	{
		// Fields
		private char _fieldDelimiter = ',';
		private char _textQualifier = '"';
		private Regex _regEx = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="CSVParserRegEx"/> class.
		/// </summary>
		public CSVParserRegEx()
		{
            ConfigurePattern();
		}

        /// <summary>
        /// Configures the pattern for <see cref="Regex"/> comparisons.
        /// </summary>
        private void ConfigurePattern()
		{
			// Matches a delimiter only when an even number of qualifiers follows it to the end of
			// the line, i.e. when it sits outside quotes. The delimiter is escaped, so a pipe or a
			// dot matches only itself; the qualifier is not, so one with special meaning in a
			// pattern alters it.
			_regEx = new Regex(
				Regex.Escape(_fieldDelimiter.ToString()) +
				"(?=([^" + _textQualifier + "]*" +
				_textQualifier + "[^" + _textQualifier + "]*" +
				_textQualifier + ")*(?![^" + _textQualifier + "]*" +
				_textQualifier + "))");
		}

        /// <summary>
        /// Gets or sets the field delimiter value.
        /// </summary>
        /// <value>The field delimiter value.</value>
        public char FieldDelimiter
		{
			get { return _fieldDelimiter; }
			set
			{
				_fieldDelimiter = value;
				// The pattern embeds both characters, so it is rebuilt whenever either one
				// changes.
				ConfigurePattern();
			}
		}

        /// <summary>
        /// Gets or sets the text qualifier which defaults to double quote `"`.
        /// </summary>
        /// <value>The text qualifier.</value>
        public char TextQualifier
		{
			get { return _textQualifier; }
			set
			{
				_textQualifier = value;
				ConfigurePattern();
			}
		}

        /// <summary>
        /// Parses the line.
        /// </summary>
        /// <param name="lineToParse">The line to parse.</param>
        /// <returns></returns>
        public IList ParseLine(string lineToParse)
		{
			// replace delimeter outside quotes with a backspace character (0x08)
			string str = _regEx.Replace(lineToParse, '\x08'.ToString());
			// split on \x08 and return result
			return str.Split('\x08');
		}
	}
}
