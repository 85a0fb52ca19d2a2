using System;

namespace BRABEVIO.ProcessCommon.IO.CSRParser
{
	/// <summary>
	/// Summary description for CSRResource.
	/// </summary>
	public class CSRResource : ICloneable
	{
		private string						_rateCode = null;
		private decimal						_value = 0;
		/// <summary>
		/// A value of -1 means no precision was given. The writer then uses default decimal
		/// formatting.
		/// </summary>
		private int							_precision = -1;
		public CSRResource() : this(null, 0, -1) {}
		public CSRResource(string rateCode, decimal resourceValue) : this(rateCode, resourceValue, -1) {}
		public CSRResource(string rateCode, decimal resourceValue, int precision)
		{
			_rateCode = rateCode;
			_value = resourceValue;
			_precision = precision;
		}

		public string RateCode
		{
			set { _rateCode = value; }
			get { return _rateCode; }
		}

		public decimal Value
		{
			set { _value = value; }
			get { return _value; }
		}

		// precision < 0 means unknown/not specified/don't care.
		//  The precision value (from created by BRABEVIO meter dump module) contain the number of
		//  decimal places that the cumulative value should be reported with. The actual value
		//	might contain greater precision. But it seemed like a reasonable choice to store 
		//	the recommended precision in the BRABEVIO resource record, because large cumulative
		//	values would report with 17-digit numbers (like meter reads)
		//	
		//	Particularily, reporting dump file records with zeros after the decimal place seemed bad.
		public int Precision
		{
			set { _precision = value; }
			get { return _precision; }
		}

		//*************************************************************************
		//	ICloneable
		//*************************************************************************

		public object Clone()
		{
			// The rate code is an immutable string and the rest are value types, so the clone
			// shares nothing that can change.
			return new CSRResource(RateCode, Value, Precision);
		}
	}
}
