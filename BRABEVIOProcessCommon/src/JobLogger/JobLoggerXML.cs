using System;
using System.Text ;
using System.Xml ;
using System.Collections.Specialized ;
using BRABEVIO.Process.Interfaces ;

namespace BRABEVIO.ProcessCommon.JobLogger
{
	/// <summary>
	/// Logger to XML file
	/// </summary>
	public class JobLoggerXML : IJobLogger
	{
		/// <summary>Characters that have an XML entity reference</summary>
		private readonly char [] ENTITY_REF_LIST = { '<' , '>' , '&' , '\'' , '"' } ;

		/// <summary>XML text writer</summary>
		private XmlTextWriter writer = null ;

		///	<summary>Last call to Dispose() was called?</summary>
		private bool disposed = false ;

		/// <summary>Close the log</summary>
		public void Close () 
		{
			// Safe to call when the log was never opened or is already closed.
			if ( writer != null )
			{
				try
				{
					//
					// guarantee the document is closed
					//
					writer.WriteEndElement () ;
					// WriteEndDocument closes every element still open, so sections left without
					// SectionEnd still give well-formed XML.
					writer.WriteEndDocument () ;
					writer.Close () ;
				}
				finally
				{
					// Cleared even if closing throws, so later calls do nothing instead of writing
					// to a closed writer.
					writer = null ;
				}
			}
		}

		///	<summary>Open a log</summary>
		///	<param name="initializeData">filename to write - C:\MyDirectory\MyLog.xml</param>
		///	<returns>true if the log was opened</returns>
		///	<exception cref="System.Exception">error opening file</exception>
		public bool Open(string initializeData) 
		{
			Close () ;
			try 
			{
				// Creates the file or replaces an existing one. Unlike the text logger, nothing is
				// appended.
				writer = new XmlTextWriter ( initializeData , Encoding.UTF8 ) ;

				// formatting options
				writer.Formatting = Formatting.Indented ;
				writer.Indentation = 4 ;

				// begin writing XML - mandatory document root
				writer.WriteStartDocument () ;
				// Root element. All sections and messages nest inside it until Close.
				writer.WriteStartElement ( "BRABEVIOJobLog" );
			} 
			catch ( Exception x ) 
			{
				Close();
				throw x ;
			}
			return true;
		}

		/// <summary>Log a section has just been ended</summary>
		/// <param name="sectionName">name of section ended</param>
		public void SectionEnd(string sectionName) 
		{
			// Closes the innermost open element whatever sectionName says, so calls must be nested
			// in the same order as SectionStart.
			if ( writer != null ) writer.WriteEndElement () ;
		}

		/// <summary>Log a section has just been started</summary>
		/// <param name="sectionName">name of section started</param>
		/// <param name="attributeList">name-value attributes</param>
		public void SectionStart ( string sectionName , NameValueCollection attributeList ) 
		{
			if ( writer == null ) return ;
			// sectionName becomes an element name, so it must be a valid XML name.
			writer.WriteStartElement(sectionName);

			if ( attributeList != null )
			{
				// add attributes (key,value pairs)
				for ( int i = 0 ; i < attributeList.Count ; i++ )
				{
					// Keys become attribute names and must be valid XML names. Attributes have to
					// follow the start tag before any content, which holds here.
					writer.WriteAttributeString ( attributeList.Keys[i] , attributeList[i] );
				}
			}
		}

		/// <summary>Write a message</summary>
		/// <param name="msgType">type of message</param>
		/// <param name="format">message (or C# format string)</param>
		/// <param name="args">optional arguments for format</param>
		public void WriteEntry ( JobLoggerSupport.MessageType msgType, string format, params object[] args) 
		{

			// logger not opened - return
			if ( writer == null ) return ;

			// empty message - nothing to log
			if ( format == null || format == "" ) return ;
			
			//
			// CDATA not supported in message buffers?  Always use normal write
			// for message (no formatting)
			//
			writer.WriteStartElement ( "message" );
			writer.WriteAttributeString ( "time" , DateTime.Now.ToString ( "yyyy-MM-dd HH:mm:ss.fff" ) ) ;
			writer.WriteAttributeString ( "type" , JobLoggerSupport.GetMessageTypeText ( msgType ) ) ;
			// With no arguments the text is used as is, so braces need no escaping.
			if ( args == null || args.Length == 0 )
			{
				// WriteString escapes these characters itself. WriteCData throws if the text
				// contains "]]>", so such text is written as an escaped string.
				if ( format.IndexOfAny ( ENTITY_REF_LIST ) > 0 && format.IndexOf ( "]]>" ) < 0 )
					writer.WriteCData ( format );
				else
					writer.WriteString ( format );
			}
			else
			{
				StringBuilder		builder = new StringBuilder () ;
				// Throws FormatException if format has placeholders that args do not satisfy.
				builder.AppendFormat ( format , args ) ;
				string				line = builder.ToString () ;
				// Line breaks also select CDATA, so multi-line messages keep their layout. Text with
				// "]]>" is written as an escaped string.
				if ( ( line.IndexOfAny ( ENTITY_REF_LIST ) > 0 || line.IndexOf ( "\r" ) >= 0 || line.IndexOf ( "\n" ) >= 0 ) && line.IndexOf ( "]]>" ) < 0 )
					writer.WriteCData ( line ) ;
				else
					writer.WriteString ( line ) ;
			}
			writer.WriteEndElement ();
			// Flushing after each entry keeps the file current. The closing root tag is written
			// only by Close.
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
					// Close ends the document only on the first Dispose(true). Without it the file
					// lacks its closing tags.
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
