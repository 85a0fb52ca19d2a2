using System;
using System.Collections;

namespace BRABEVIO.ProcessCommon.IO.CSVParser
{
	/// <summary>
	/// Implementation of an <see cref="ICSVParser"/> based on parsing CSV
	/// text file by character.
	/// </summary>
	public class CSVParserByChar : ICSVParser
	{
        /// <summary>
        /// Gets or sets the field delimiter value.
        /// </summary>
        /// <value>The field delimiter value.</value>
        public char FieldDelimiter
		{
			get { return fieldDelimiterValue; }
			set { fieldDelimiterValue = value; }
		}

        /// <summary>
        /// Gets or sets the text qualifier.
        /// </summary>
        /// <value>The text qualifier.</value>
        public char TextQualifier
		{
			get { return textQualifierValue; }
			set { textQualifierValue = value; }
		}

        /// <summary>
        /// Parses the line.
        /// </summary>
        /// <param name="lineToParse">The line to parse.</param>
        /// <returns></returns>
        public IList ParseLine (string lineToParse)
		{
			// Tracks whether the scan is inside a qualified value, so delimiters there do not end
			// the field.
			bool isInString = false;
			int i = 0;
			int iValueStart = 0;
			int sourceStringLength = lineToParse.Length;

			// empty line?
			if (sourceStringLength <= 0)
				return null;

			char[] source = new char[sourceStringLength];
			lineToParse.CopyTo(0, source, 0, sourceStringLength);
			// The list is reused across calls, so one instance must not parse two lines at once.
			fieldList.Clear();

			while (i < sourceStringLength)
			{
				iValueStart = i;

				// Iterate to end of the field
				for (; i < sourceStringLength; i++)
				{
					// get char of current position
					if (source[i] == this.FieldDelimiter)
					{
						// End of field?
						if (!isInString)
							break; // End For
					}
					else if (source[i] == this.TextQualifier)
					{
						if (isInString)
						{
							isInString = false;
							// The closing qualifier ends the field; any text after it up to the
							// next delimiter is skipped by the loop below.
							break; // exit for loop
						}
						else
						{
							// The field value starts after the opening qualifier, so quotes are
							// not part of the result.
							iValueStart = i + 1;
							isInString = true;
						}
					}
				} // for - until end of field or end of line

				// Add string to list
				fieldList.Add(lineToParse.Substring(iValueStart, i - iValueStart));

				// Iterate past next delimiter
				for (; i < sourceStringLength; i++)
				{
					if (source[i] == this.FieldDelimiter)
					{
						i++;
						// A trailing delimiter yields a final empty field, e.g. "a,b," gives three
						// fields: a, b and "".
						if (i >= sourceStringLength)
							fieldList.Add(""); // Add extra null field

						break; // get out of for loop
					}
				} // for
			} // while

			// Put into a fixed size array for best performance
			string[] resultArray = new string[fieldList.Count];
			fieldList.CopyTo(resultArray);

			// Return result
			return resultArray;
		}

        // Private Vars
        private ArrayList fieldList = new ArrayList();
		private char fieldDelimiterValue = ',';
		private char textQualifierValue = '"';

	}
}
