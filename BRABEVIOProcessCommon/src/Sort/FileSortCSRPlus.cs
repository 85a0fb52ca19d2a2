/*
 * Sorts a file of CSR records by DateEnd with an external merge sort. SortFile passes every input
 * record to the nested Sorter. Sorter keeps records in memory; when the list passes 4096 entries
 * it sorts the batch, writes it to a numbered work file under %TEMP%, and clears the list.
 * Sorter's enumerator then merges the in-memory list with the head record of each work file and
 * deletes each work file once it is read out. Initialize separately parses a text specification
 * into the FileSortKey list m_sortKeys.
 */
using System;
using System.Collections;
using System.IO;
using BRABEVIO.ProcessCommon.IO.CSRParser;

namespace BRABEVIO.ProcessCommon.Sort
{
	public class FileSortCSRPlus : IFileSort
	{
		private class Sorter : IEnumerable
		{
            private sealed class CSRPlusComparer : IComparer
            {
                /// <summary>
                /// Orders null before any record, then compares DateEnd only. ArrayList.Sort is not
                /// stable, so records with equal DateEnd may come out in any order.
                /// </summary>
                public int Compare(object x, object y)
                {
                    if ( (null == x) && (null == y) )
                        return 0;
                    else if ( null == x )
                        return -1;
                    else if ( null == y )
                        return 1;

                    CSRRecord csrRecord1 = (CSRRecord)x;
                    CSRRecord csrRecord2 = (CSRRecord)y;

					if ( csrRecord1.DateEnd < csrRecord2.DateEnd)
						return -1;
					else if ( csrRecord1.DateEnd > csrRecord2.DateEnd)
						return 1;
					else
						return 0;
				}
			}

			/// <summary>
			/// Spills on the 4097th record held in memory. For example, 10000 records give work
			/// files 0 and 1 of 4097 records each and leave 1806 in memory.
			/// </summary>
			public void Add(CSRRecord value)
			{
				m_isSorted = false;
				m_itemCount++;

				if (1 == m_itemCount)
				{
					// Only the first record decides whether the work files and the final output
					// are written as CSR+.
					m_writeCSRPlusRecords = value.IsCSRPlusRecord;
				}
				m_listItems.Add(value);
				if (4096 < m_listItems.Count)
				{
					m_listItems.Sort(new CSRPlusComparer());
					
					CSRWriter csrWriter = new CSRWriter();
					// The file name comes from m_workFileCount, so the enumerator can reopen the
					// work files as 0 through m_workFileCount-1.
					csrWriter.FileOpen(Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "BRABEVIOSortWork" + m_workFileCount.ToString() + ".txt"), true);
					csrWriter.WriteCSRPlus = m_writeCSRPlusRecords;
					for (int i=0; i<m_listItems.Count; i++)
						csrWriter.WriteCSRRecord((CSRRecord)m_listItems[i]);
					csrWriter.FileClose();

					// Incremented only after the file is closed, so the count equals the number of
					// complete work files.
					m_workFileCount++;
					m_listItems.Clear();
				}
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				// Each call returns a new enumerator with its own readers and position over this
				// shared list.
				return new FileSortCSRPlus.Sorter.SortEnumerator(this);
			}

            public bool WriteCSRPlusRecords
            {
                get {return m_writeCSRPlusRecords; }
            }


			/// <summary>
			/// Each MoveNext returns the smallest record among the next unread in-memory item and
			/// the current record of every open work-file reader.
			/// </summary>
			private class SortEnumerator : System.Collections.IEnumerator
			{
				#region Properties

				public SortEnumerator(FileSortCSRPlus.Sorter value)
				{
					m_sortRef = value;
				}

				#endregion

				#region IEnumerator Members

				public bool MoveNext()
				{
					m_currentCSR = null;
					
					// The first call sorts the in-memory list and opens every work file. It reads
					// one record from each, so every reader holds that file's smallest entry.
					if (!m_initialized)
					{
						m_initialized = true;

						// sort the in-memory list if it wasn't done before
						if (!m_sortRef.m_isSorted && 0 < m_sortRef.m_listItems.Count)
						{
							m_sortRef.m_listItems.Sort(new CSRPlusComparer());
						}

						// open the work files, create csrReaders, prime the pump with the first records
						for (int i=0; i<m_sortRef.m_workFileCount; i++)
						{
							CSRReader csrReader = new CSRReader();
							csrReader.FileOpen(Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "BRABEVIOSortWork" + i.ToString() + ".txt"));
							csrReader.FileMoveNext();
							m_CSRReaders.Add(csrReader);
						}
					}

					// find the next record using a merge sort
					if ((m_inMemoryIdx + 1) <= m_sortRef.m_listItems.Count)
					{
						m_currentCSR = (CSRRecord)m_sortRef.m_listItems[m_inMemoryIdx];
					}
					// Stays -1 unless a work file supplies the winner. This decides below whether
					// a reader or the in-memory index moves on.
					int csrReaderIdx = -1;
					for (int i=0; i<m_CSRReaders.Count; i++)
					{
						CSRReader csrReader = (CSRReader)m_CSRReaders[i];
						if (csrReader.FileIsOpen)
						{
							int result = m_comparer.Compare(m_currentCSR, csrReader.CurrentCSRRecord);
							// A reader wins only with a strictly smaller DateEnd, so ties go to
							// the in-memory record, then to the lowest reader index. For example,
							// in-memory DateEnd 5 against a reader at 3 gives Compare 1, and the
							// reader's record is taken.
							if ((null != csrReader.CurrentCSRRecord) && ((null == m_currentCSR) || (0 < result)))
							{
								// Cloned before FileMoveNext below moves this reader on.
								m_currentCSR = (CSRRecord)csrReader.CurrentCSRRecord.Clone();
								csrReaderIdx = i;
							}
						}
					}
					// Exactly one source advances per call: the winning reader, or otherwise the
					// in-memory index.
					if (0 <= csrReaderIdx)
					{
						// close and delete the work file if this was its last record
						CSRReader csrReader = (CSRReader)m_CSRReaders[csrReaderIdx];
						if (!csrReader.FileMoveNext())
						{
							csrReader.FileClose();
							File.Delete(csrReader.Filename);
						}
					}
					else if (null != m_currentCSR)
					{
						m_inMemoryIdx++;
					}
					// No source had a record left, so the enumeration ends. Readers still open are
					// closed and their work files removed.
					if (null == m_currentCSR)
					{
						// clean up any open files
						for (int i=0; i<m_CSRReaders.Count; i++)
						{
							((CSRReader)m_CSRReaders[i]).FileClose();
							if(File.Exists(((CSRReader)m_CSRReaders[i]).Filename))
								File.Delete(((CSRReader)m_CSRReaders[i]).Filename);
						}
						m_CSRReaders.Clear();
					}

					return (null != m_currentCSR);
				}

				public void Reset()
				{
					// The next MoveNext repeats the setup; m_inMemoryIdx and m_currentCSR are left
					// as they are.
					m_initialized = false;

					for (int i=0; i<m_CSRReaders.Count; i++)
					{
						((CSRReader)m_CSRReaders[i]).FileClose();
					}
					m_CSRReaders.Clear();
				}

				public object Current
				{
					get
					{
						return m_currentCSR;
					}
				}

				#endregion

				#region Member Variables

				bool m_initialized = false;
				FileSortCSRPlus.Sorter m_sortRef = null;
				ArrayList m_CSRReaders = new System.Collections.ArrayList();
				/// <summary>
				/// Index of the next in-memory record to return.
				/// </summary>
				int m_inMemoryIdx = 0;
				CSRRecord m_currentCSR = null;
				IComparer m_comparer = new CSRPlusComparer();

				#endregion
			}
            
            #region Member Variables

            private ArrayList m_listItems = new System.Collections.ArrayList();
			private int m_workFileCount = 0;
			/// <summary>
			/// Every Add sets this to false, and MoveNext sorts the list when it is false and not
			/// empty.
			/// </summary>
			private bool m_isSorted = true;
            private bool m_writeCSRPlusRecords = false;
            private int m_itemCount = 0;
            
            #endregion		
        }
        
		#region Member Variables

		private ArrayList m_sortKeys = new System.Collections.ArrayList();

		#endregion


        public FileSortCSRPlus()
        {
        }

        #region Abstract Methods

        public void Initialize(string sortKeySpec)
        {
            // Keys are rebuilt from scratch on each call.
            m_sortKeys.Clear();

            if ( (null == sortKeySpec) || (0 == sortKeySpec.Length) )
                sortKeySpec = "Header, StartDate";

            // Tokens are split on commas and spaces and matched case-insensitively. For example,
            // "StartDate desc, RateCode2" gives STARTDATE, DESC, an empty token and RATECODE2. The
            // result is a descending STARTDATE key on field 1 and an ascending RATECODE key on
            // field 2.
            string[] sortKeys = sortKeySpec.Replace(",", " ").ToUpper().Split(' ');

            // CSR+ Sort keys are grouped together by a 5 character ID code plus a field number
            FileSortKey fileSortKey = null;
            foreach(string sortKey in sortKeys)
            {
                string trimmedSortKey = sortKey.Trim();
                switch(trimmedSortKey)
                {
                    // ASC and DESC change the most recently added key; before any key is added
                    // they are ignored.
                    case "ASC" : case "ASCENDING" :
				        if (0 < m_sortKeys.Count)
					        ((FileSortKey)m_sortKeys[m_sortKeys.Count-1]).Ascending = true;
                        break;
                    case "DESC": case "DESCENDING":
				        if (0 < m_sortKeys.Count)
					        ((FileSortKey)m_sortKeys[m_sortKeys.Count-1]).Ascending = false;
                        break;
                    // The PLUSHEADER keys carry a character offset and length with field number 0;
                    // the other keys use -1 for both and a field number.
                    case "PLUSHEADER_STARTDATE":
                        fileSortKey = new FileSortKey("HEADER_DATE_START", true, 4, 8, 0);
                        break;
                    case "PLUSHEADER_ENDDATE":
                        fileSortKey = new FileSortKey("PLUSHEADER_DATE_END", true, 12, 8, 0);
                        break;
                    case "PLUSHEADER_ACCOUNTCODE":
                        fileSortKey = new FileSortKey("PLUSHEADER_ACCOUNT_CODE", true, 20, 3, 0);
                        break;
                    case "HEADER":
                        fileSortKey = new FileSortKey("HEADER", true, -1, -1, 0);
                        break;
                    case "STARTDATE":
                        fileSortKey = new FileSortKey("STARTDATE", true, -1, -1, 1);
                        break;
                    case "ENDDATE":
                        fileSortKey = new FileSortKey("ENDDATE", true, -1, -1, 2);
                        break;
                    case "STARTTIME":
                        fileSortKey = new FileSortKey("STARTTIME", true, -1, -1, 3);
                        break;
                    case "ENDTIME":
                        fileSortKey = new FileSortKey("ENDTIME", true, -1, -1, 4);
                        break;
                    case "SHIFTCODE":
                        fileSortKey = new FileSortKey("SHIFTCODE", true, -1, -1, 5);
                        break;
                    default:
						// Empty tokens, produced by adjacent separators, add nothing.
						if (0 < trimmedSortKey.Length)
						{
							// IDENTIFIERVALUE also starts with IDENTIFIER, so it is excluded here
							// and handled by the next branch.
							if (trimmedSortKey.StartsWith("IDENTIFIER") && !trimmedSortKey.StartsWith("IDENTIFIERVALUE"))
							{
								try
								{
									// The digits after the 10-character prefix give the field
									// number. A missing or non-numeric suffix makes int.Parse
									// throw, which is reported as ArgumentException.
									fileSortKey = new FileSortKey("IDENTIFIER", true, -1, -1, int.Parse(trimmedSortKey.Substring(10, trimmedSortKey.Length-10)));
								}
								catch
								{
									throw new ArgumentException("Unknown field '" + trimmedSortKey + "'");
								}
							}
							else if (trimmedSortKey.StartsWith("IDENTIFIERVALUE"))
							{
								try
								{
									fileSortKey = new FileSortKey("IDENTIFIERVALUE", true, -1, -1, int.Parse(trimmedSortKey.Substring(15, trimmedSortKey.Length-15)));
								}
								catch
								{
                                    throw new ArgumentException("Unknown field '" + trimmedSortKey + "'");
                                }
                            }
							else if (trimmedSortKey.StartsWith("RATECODE"))
							{
								try
								{
									fileSortKey = new FileSortKey("RATECODE", true, -1, -1, int.Parse(trimmedSortKey.Substring(8, trimmedSortKey.Length-8)));
								}
								catch
								{
                                    throw new ArgumentException("Unknown field '" + trimmedSortKey+ "'");
								}
							}
							else if (trimmedSortKey.StartsWith("RESOURCEVALUE"))
							{
								try
								{
									fileSortKey = new FileSortKey("RESOURCEVALUE", true, -1, -1, int.Parse(trimmedSortKey.Substring(13, trimmedSortKey.Length-13)));
								}
								catch
								{
									throw new ArgumentException("Unknown field '" + trimmedSortKey + "'");
								}
							}
							else 
							{
								// Any other token stops parsing, leaving m_sortKeys with only the
								// keys parsed before it.
								throw new ArgumentException("Unknown field '" + trimmedSortKey + "'");
							}
						}
                        break;
                }
                if (null != fileSortKey)
                {
				    m_sortKeys.Add(fileSortKey);
                    // Reset so that a later ASC or DESC token does not add the same key a second
                    // time.
                    fileSortKey = null;
                }
            }
        }

        /// <summary>
        /// Returns true unless an exception is thrown; sortStats is not changed.
        /// </summary>
        public bool SortFile(string filenameInput, string filenameOutput, ref FileSortStats sortStats)
        {
			FileSortCSRPlus.Sorter sorter = new FileSortCSRPlus.Sorter();
			CSRReader csrReader = new CSRReader();
			csrReader.FileOpen(filenameInput);
			while (csrReader.FileMoveNext())
			{
				sorter.Add((CSRRecord)csrReader.CurrentCSRRecord.Clone());
			}
			csrReader.FileClose();

			CSRWriter csrWriter = new CSRWriter();
			csrWriter.FileOpen(filenameOutput, true);
			// Set before any record is written, so the output uses the format of the first input
			// record.
			csrWriter.WriteCSRPlus = sorter.WriteCSRPlusRecords;
			IEnumerator csrEnumerator = sorter.GetEnumerator();
			while (csrEnumerator.MoveNext())
			{
				csrWriter.WriteCSRRecord((CSRRecord)csrEnumerator.Current);
			}
			csrWriter.FileClose();

			return true;
        }

        #endregion
    }
}
