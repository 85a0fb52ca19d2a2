using System;
using System.Text ;
using System.Collections ;
using System.Collections.Specialized ;
using System.IO ;
using BRABEVIO.Process.Interfaces ;

namespace BRABEVIO.ProcessCommon.JobLogger
{
	/// <summary>
	/// Log to a text file
	/// </summary>
	public class JobLoggerTextFile : IJobLogger
	{
		/// <summary>Writer to log</summary>
		private StreamWriter writer = null ;

		///	<summary>Last call to Dispose() was called?</summary>
		private bool disposed = false ;

		/// <summary>Level of indenting</summary>
		private int indentLevel = 0 ;

		/// <summary>Close the log</summary>
		public void Close () 
		{
			// Safe to call when the log was never opened or is already closed.
			if ( writer != null )
			{
				try
				{
					try
					{
						writer.Flush () ;
					}
					finally
					{
						// Closed even if Flush throws, so the file is released.
						writer.Close () ;
					}
				}
				finally
				{
					// Cleared even if Flush or Close throws, so later WriteEntry calls become
					// no-ops instead of writing to a broken stream.
					writer = null ;
				}
			}
		}

		///	<summary>Open the log</summary>
		///	<param name="initializeData">log file path - e.g. C:\MyDirectory\MyLog.txt</param>
		///	<returns>true, if log was opened</returns>
		///	<remarks>the log is appended to an existing file and may be shared with other readers and writers</remarks>
		///	<exception cref="System.Exception">error while opening file</exception>
		public bool Open(string initializeData) 
		{
			// Reopening closes any previous file first, so only one file is held at a time.
			Close () ;
			try 
			{
				// Append creates the file if it is missing and otherwise adds to its end.
				// FileShare.ReadWrite lets other processes read or write the file while it is
				// open.
				writer = new StreamWriter ( new FileStream ( initializeData , FileMode.Append , FileAccess.Write , FileShare.ReadWrite ) ) ;
			}
			catch ( Exception x ) 
			{
				Close () ;
				throw x ;
			}
			return true;
		}

		///	<summary>Log a section ended</summary>
		///	<param name="sectionName">name of section ended</param>
		public void SectionEnd(string sectionName) 
		{
			// SectionStart and SectionEnd must be paired. An extra SectionEnd drives the level
			// below zero, and indentation stays off until the level is positive again.
			this.indentLevel-- ;
		}

		///	<summary>Log a section started</summary>
		///	<param name="sectionName">name of section ended</param>
		///	<param name="attributeList">e.g. start time</param>
		public void SectionStart(string sectionName, NameValueCollection attributeList) 
		{
			this.indentLevel++ ;
		}

		///	<summary>Write a message</summary>
		///	<param name="msgType">message type</param>
		///	<param name="format">message format string - C# string format parameters supported</param>
		///	<param name="args">optional arguments to format</param>
		///	<see cref="Console.WriteLine(string, object[])"/>
		public void WriteEntry ( JobLoggerSupport.MessageType msgType , string format , params object[] args ) 
		{
			// Entries written before Open or after Close are silently dropped.
			if ( writer == null ) return ;
			// null, empty or a lone "\n" writes a blank line with no timestamp header.
			if ( format == null || format.Length == 0 || format == "\n" )
			{
				writer.WriteLine () ;
				// done - return
			}
			else
			{
				//
				// see if the message has multi-lines - looking for any
				// CR or NL character escape sequences at this point
				//
				bool	oneLine = format.IndexOf("\r") < 0 && format.IndexOf("\n") < 0 ;
				if ( oneLine ) 
				{
					//
					// one line of output
					//
					writer.Write ( 
						DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+": "+
						JobLoggerSupport.GetMessageTypeText(msgType) + " " ) ;
					// Two spaces per level, e.g. level 3 adds 6 spaces after the header.
					if ( this.indentLevel > 0 ) writer.Write ( "".PadLeft ( indentLevel * 2 , ' ' ) ) ;
					// With no arguments the text is written literally, so braces need no escaping.
					// With arguments it goes through String.Format.
					if ( args == null || args.Length == 0 )
						writer.WriteLine ( format ) ;
					else
						writer.WriteLine ( format , args ) ;
				}
				else
				{
					//
					// break this up into lines by format specifications
					//

					// the lines
					ArrayList			lineList = new ArrayList () ;
                
					// hold the lines into this builder
					StringBuilder		line = new StringBuilder () ;

					// Arguments are applied first, so each line is written already formatted.
					if ( args != null && args.Length > 0 ) format = String.Format ( format , args ) ;

					// format is at least one character here (the empty case returned earlier), so
					// format[0] is valid on the first pass.
					int				scan = 0 ;
					do
					{
						// "\r\n" counts as one break, and a lone "\r" also ends a line.
						if ( format[scan] == '\r' ) 
						{
							//
							// handle a carriage return character (CR new format)
							//
							if ( scan < format.Length ) scan++ ;
							if ( scan < format.Length && format[scan] == '\n' ) scan++ ;
							// Every break emits the collected line, even an empty one, so "a\n\nb"
							// gives "a", "" and "b". Lines are written without further formatting.
							lineList.Add ( line.ToString () ) ;
							line.Length = 0 ;
						}
						else if ( format[scan] == '\n' )
						{
							//
							// handle a line feed character (LF older format)
							//
							scan++ ;
							lineList.Add ( line.ToString () ) ;
							line.Length = 0 ;
						}
						else
						{
							//
							// maintain the line contents with any other character
							//
							line.Append ( format[scan] ) ;
							scan++ ;
						}
					} while ( scan < format.Length ) ;

					//
					// don't forget any portion of the format that was just /n terminated
					//
					if ( line.Length > 0 )
					{
						// A message ending in a break adds no empty last line, so "a\nb\n" gives
						// two lines.
						lineList.Add ( line.ToString () ) ;
					}

					//
					// output the entire set of lines passed in with consistent headers
					//
					for ( int i = 0 ; i < lineList.Count ; i++ )
					{
						// Each line gets its own header, and the time is taken per line, so times
						// may differ by a few milliseconds.
						writer.Write ( 
							DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+": "+
							JobLoggerSupport.GetMessageTypeText(msgType) + " " ) ;
						if ( this.indentLevel > 0 ) writer.Write ( "".PadLeft ( indentLevel * 2 , ' ' ) ) ;
						writer.WriteLine ( (string) lineList[i] ) ;
					}
				}
			}

			//
			// always flush the log - nothing is lost even if the application crashes
			//
			writer.Flush () ;
		}

		#region IDisposable Support

		///	<summary>Release all resources held by this instance</summary>
		///	<remarks> Disposes of this instance by calling Dispose ( bool ) and passing
		///	in true, meaning all resources held by this instance should be freed up.
		///	In addition, the garbage collector will Suppress Finalization so that
		///	the destructor is not called.</remarks>
		public void Dispose ()
		{
			//
			// release all resources
			//
			Dispose ( true ) ;

			//
			// tell the garbage collector not to finalize, which may be an expensive
			// operation.
			//
			GC.SuppressFinalize ( this ) ;
		}

		///	<summary>Release all resource held by this instance</summary>
		///	<param name="disposing">if true, release all resources (managed and unmanaged)</param>
		///	<remarks>if disposing is false, release only unmanaged resources</remarks>
		private void Dispose ( bool disposing )
		{
			//
			// dispose of everything if do it once
			//
			if ( ! this.disposed )
			{
				//
				// release managed resources (IDisposable members)
				//
				if ( disposing )
				{
					// Close flushes and releases the file only on the first Dispose(true).
					Close () ;
				}
			}

			//
			// mark as disposed
			//
			this.disposed = true ;
		}
		#endregion // IDisposable
	}
}
