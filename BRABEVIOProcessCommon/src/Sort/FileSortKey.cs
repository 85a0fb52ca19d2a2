/*
 * Holds one sort key: a name, a direction, and either a character offset and length or a field
 * number. A value of -1 marks a position as unused, and the default constructor sets -1 for all
 * three.
 */
using System;

namespace BRABEVIO.ProcessCommon.Sort
{
	/// <summary>
	/// FileSortKey is an internal support class for the files sorting classes.
	/// </summary>
	public class FileSortKey
	{
		public FileSortKey() : this("", true, -1, -1, -1)
		{
		}

		/// <summary>
		/// Both constructors set Ascending to true by default; it can be changed later.
		/// </summary>
		public FileSortKey(string name, bool ascending, int offset, int length, int fieldNumber)
		{
			m_name = name;
			m_ascending = ascending;
			m_offset = offset;
			m_length = length;
			m_fieldNumber = fieldNumber;
		}

		public bool Ascending
		{
			get
			{
				return m_ascending;
			}
			set
			{
				m_ascending = value;
			}
		}

		public int FieldNumber
		{
			get
			{
				return m_fieldNumber;
			}
			set
			{
				m_fieldNumber = value;
			}
		}

		public int Length
		{
			get
			{
				return m_length;
			}
			set
			{
				m_length = value;
			}
		}

		/// <summary>
		/// Name is private, so only this class reads it.
		/// </summary>
		private string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public int Offset
		{
			get
			{
				return m_offset;
			}
			set
			{
				m_offset = value;
			}
		}

		private bool		m_ascending = true;
		private int			m_fieldNumber = -1;
		private int			m_length = -1;
		private String		m_name = "";
		private int			m_offset = -1;
	}
}
