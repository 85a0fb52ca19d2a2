using System;
using System.Text ;
using System.Collections.Specialized ;
using System.Xml ;
using System.Xml.Serialization;
using BRABEVIO.Process.Interfaces ;

namespace BRABEVIO.ProcessCommon.JobLogger
{
	/// <summary>
	/// Log to a DHTML TreeView with an XSLT
	/// </summary>
	public class JobLoggerXMLTreeView : IJobLogger
	{
		/// <summary>Characters that have an XML entity reference</summary>
		private readonly char [] ENTITY_REF_LIST = { '<' , '>' , '&' , '\'' , '"' } ;

		/// <summary>XML document being output</summary>
		private XmlDocument xmlDocument = null ;

		/// <summary>node that new sections and entries are added to</summary>
		private XmlNode currentNode = null ;

		///	<summary>Last call to Dispose() was called?</summary>
		private bool disposed = false ;

		/// <summary>filename to write XML</summary>
		private string filename = null ;

		/// <summary>Close the log</summary>
		public void Close () 
		{
			// The whole tree is written only here. Until Close runs, nothing reaches the disk.
			if ( xmlDocument != null )
			{
				try
				{
					//
					// save the document to disk
					//
					xmlDocument.Save ( filename ) ;
				}
				finally
				{
					// Cleared in finally, so a failed save is not repeated by a later Close or
					// Dispose.
					xmlDocument = null ;
					filename = null ;
				}
			}
		}

		/// <summary>Open the log</summary>
		/// <param name="initializeData">filename of log</param>
		/// <returns>true, if log opened</returns>
		/// <exception cref="System.Exception">log could not be opened</exception>
		public bool Open(string initializeData) 
		{
			// Reopening saves the previous document to its own file before filename is replaced.
			Close () ;

			filename = initializeData ;

			try 
			{
				//
				// setup Xml document to write
				//
				xmlDocument = new XmlDocument () ;
				// XmlDocument requires the declaration to be its first node, so it is appended
				// before the stylesheet instruction and the root.
				xmlDocument.AppendChild ( xmlDocument.CreateXmlDeclaration ( "1.0" , "UTF-8" , "no" ) ) ;

				//
				// setup xslt for rending done by client browser
				//
				xmlDocument.AppendChild ( xmlDocument.CreateProcessingInstruction ( "xml-stylesheet" , "type=\"text/xsl\" href=\"TreeView.xslt\"" ) ) ;

				//
				// root element of document
				//
				XmlNode			root		= xmlDocument.CreateElement ( "treeview" ) ;
				XmlAttribute	rootTitle	= xmlDocument.CreateAttribute ( "title" ) ;
				// The title records when the log was opened, to the millisecond.
				rootTitle.Value = "BRABEVIO Job Log from " + DateTime.Now.ToString ( "yyyy-MM-dd HH:mm:ss.fff" ) ;
				root.Attributes.Append ( rootTitle ) ;
				// The root goes last. A document holds only one element at top level.
				xmlDocument.AppendChild ( root ) ;
				currentNode = root ;
			} 
			catch ( Exception x ) 
			{
				Close();
				throw x ;
			}
			return true;
		}

		/// <summary>Log a section ended</summary>
		/// <param name="sectionName">name of sectin ended</param>
		public void SectionEnd(string sectionName) 
		{
			// Closes the innermost open section whatever sectionName says.
			currentNode = currentNode.ParentNode ;
		}

		/// <summary>Log a section started</summary>
		/// <param name="sectionName">name of section started</param>
		/// <param name="attributeList">optional name-value parameters</param>
		public void SectionStart ( string sectionName , NameValueCollection attributeList) 
		{

			// build up a display line
			StringBuilder builder = new StringBuilder();

			// build up attribute into display line
			if (attributeList != null)
			{
				for (int i = 0 ; i < attributeList.Count; i++)
				{
					// line buildup
					builder.Append(attributeList[i]);
					// Each value is followed by a space, so values "a" and "b" give "a b ".
					builder.Append(" ");
				}
			}

			// add a folder that later sections and entries nest under
			XmlNode			folder		= xmlDocument.CreateElement ( "folder" ) ;
			XmlAttribute	folderTitle	= xmlDocument.CreateAttribute ( "title" ) ;
			folderTitle.Value = ( sectionName + " " + builder.ToString () ).TrimEnd () ;
			folder.Attributes.Append ( folderTitle ) ;
			currentNode = currentNode.AppendChild ( folder ) ;
		}

		/// <summary>Write a message</summary>
		/// <param name="msgType">type of message</param>
		/// <param name="format">message or C# format string</param>
		/// <param name="args">optional arguments for format</param>
		public void WriteEntry ( JobLoggerSupport.MessageType msgType, string format, params object[] args) 
		{
			//
			// format message
			//
			StringBuilder builder = new StringBuilder();

			// empty message - nothing to log
			if (format == null || format == "")
			{
				// Empty or null messages return before any formatting is attempted.
				return ;  // don't allow empty argument line
			}

			//
			// build the line from the format string
			//
			if (args == null || args.Length == 0) 
			{
				builder.Append(format);
			}
			else 
			{
				// Throws FormatException if format has placeholders that args do not satisfy.
				builder.AppendFormat(format, args);
			}

			// add a leaf holding the line to the current section
			XmlNode			leaf		= xmlDocument.CreateElement ( "leaf" ) ;
			XmlAttribute	leafTitle	= xmlDocument.CreateAttribute ( "title" ) ;
			leafTitle.Value = builder.ToString () ;
			leaf.Attributes.Append ( leafTitle ) ;
			currentNode.AppendChild ( leaf ) ;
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
