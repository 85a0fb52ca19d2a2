using System.Collections;

namespace BRABEVIO.ProcessCommon.IO.CSVParser
{
	/// <summary>
	///	Define the methods required of derived classes
	/// </summary>
	/// <remarks>
	///	Only exposed member should be ParseLine
	/// </remarks>
	public interface ICSVParser
	{
		/// <summary>
		///	Parses the string into component values 
		/// </summary>
		/// <returns>
        ///	A list of string values
		/// </returns>
		/// <param name="lineToParse">
		///	Line to be parsed
		/// </param>
		IList ParseLine( string lineToParse );

		/// <summary>
		///	Read-write property to set the character to be used as the delimiter
		/// </summary>
		/// <exception cref="BRABEVIO.ProcessCommon.IO.CSVParser.InvalidStateException">
		///	Value being set in property is the same as the existing textQualifier
		/// </exception>
		/// 
		char FieldDelimiter { get; set; }
		/// <summary>
		///	Read-write property to set the character to be used as the textQualifier
		/// </summary>
		/// <exception cref="BRABEVIO.ProcessCommon.IO.CSVParser.InvalidStateException">
		///	Value being set in property is the same as the existing fieldDelimiter
		/// </exception>
		/// 
		char TextQualifier { get; set; }

	}
}
