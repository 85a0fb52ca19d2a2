using System;
using System.Collections.Specialized ;

using BRABEVIO.Process.Interfaces ;

namespace BRABEVIO.ProcessCommon.JobLogger
{
	/// <summary>
	/// JobLogger to Standard Out
	/// </summary>
	public class JobLoggerStdOut : IJobLogger
	{
		/// <summary>Close the log</summary>
		public void Close () 
		{
		}

		///	<summary>Open the log</summary>
		///	<param name="initializeData">null</param>
		///	<returns>true being the log was opened</returns>
		public bool Open(string initializeData) 
		{
			// Standard output needs no setup, so Open always succeeds and ignores initializeData.
			return true;
		}

		///	<summary>Log a section ended</summary>
		///	<param name="sectionName">name of section ended</param>
		public void SectionEnd(string sectionName) 
		{
		}

		///	<summary>Log a section started</summary>
		///	<param name="sectionName">name of section ended</param>
		///	<param name="attributeList">e.g. start time</param>
		public void SectionStart(string sectionName, NameValueCollection attributeList) 
		{
		}

		///	<summary>Write a message</summary>
		///	<param name="msgType">message type</param>
		///	<param name="format">message format string - C# string format parameters supported</param>
		///	<param name="args">optional arguments to format</param>
		///	<see cref="Console.WriteLine(string, object[])"/>
		public void WriteEntry(JobLoggerSupport.MessageType msgType, string format, params object[] args) 
		{
			// Header is the local time to milliseconds plus the message type text, followed by the
			// message on the same line.
			System.Console.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")+": "+JobLoggerSupport.GetMessageTypeText(msgType) + " ");
			// Only a null args prints format literally. A call without arguments passes an empty
			// array, so format still goes through String.Format and literal braces must be escaped
			// as {{ }}.
			if (args == null)
				System.Console.Out.WriteLine(format);
			else
				System.Console.Out.WriteLine(format,args);
		}

		///	<summary>Last call to Dispose() was called?</summary>
		private bool disposed = false ;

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
					// Flushes buffered console output. Nothing else is owned by this logger.
					System.Console.Out.Flush () ;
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
