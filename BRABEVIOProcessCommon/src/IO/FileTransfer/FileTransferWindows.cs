using System ;
using System.Collections ;
using System.Collections.Specialized ;
using System.IO ;
using BRABEVIO.Process.Interfaces ;

namespace BRABEVIO.ProcessCommon.IO.FileTransfer
{
	/// <summary>
	/// File transfer within the Windows file system.
	/// </summary>
	public class FileTransferWindows : IFileTransfer
	{
		///	<summary>Last call to Dispose() was called?</summary>
		private bool disposed = false ;

		/// <summary>Parameters</summary>
		private System.Collections.Specialized.HybridDictionary parameterList = new System.Collections.Specialized.HybridDictionary() ;

		#region IFileTransfer Members

		///	<summary>Parmeter list</summary>
		System.Collections.IDictionary IFileTransfer.Parameters
		{
			get
			{
				return this.parameterList ;
			}
			// The value must be a HybridDictionary. Any other IDictionary throws
			// InvalidCastException here.
			set
			{
				this.parameterList = (HybridDictionary) value ;
			}
		}

		///	<summary>Retrieve parameter value</summary>
		///	<param name="parameterName">name of the parameter</param>
		///	<returns>value or null, if no parameter matches parameterName</returns>
		private string	GetParameterValue ( 
			string		parameterName )
		{
			// Case-insensitive lookup, so "Overwrite" and "overwrite" find the same entry. Values
			// must be non-null.
			string		nameTest = parameterName.ToLower () ;
			foreach ( DictionaryEntry scan in this.parameterList )
			{
				if ( scan.Key.ToString().ToLower() == nameTest ) 
					return scan.Value.ToString () ;
			}
			return null ;
		}

		///	<summary>Retrieve parameter value as a boolean</summary>
		///	<param name="parameterName">name of the parameter</param>
		///	<param name="defaultValue">default value if parameter not found</param>
		///	<returns>value or defaultValue, if no parameter matches parameterName</returns>
		///	<remarks>valid boolean strings are "true"/"True"/"TRUE" or "yes"/"Yes"/"YES"</remarks>
		private bool GetParameterValueBoolean ( 
			string		parameterName ,
			bool		defaultValue )
		{
			string		s = GetParameterValue ( parameterName ) ;
			if ( s != null )
			{
				s = s.ToLower () ;
				// Anything other than "true" or "yes" in any case reads as false rather than as
				// defaultValue.
				return ( s == "true" || s == "yes" ) ;
			}
			return defaultValue ;
		}

		///	<summary>Open network connection</summary>
		///	<exception cref="System.Exception">error condition in opening connection</exception>
		public void OpenConnection() 
		{
			//
			// should be disposed - this instance was already disposed
			//
			if ( this.disposed ) throw new Exception ( "Instance has been disposed" ) ;

		}

		///	<summary>Close network connection</summary>
		public void CloseConnection() 
		{
		}

		///	<summary>Normalize transfer filename to include file name</summary>
		///	<param name="fileNameFrom">name of file transfer from</param>
		///	<param name="fileNameTo">name of file transfer to</param>
		///	<returns>name of to file name with name of file added</returns>
		///	<remarks>
		///		SomeFileInQFrom.doc		to			SomeFileInQFrom.doc
		///		SomeFileIInQFrom.doc	to			C:\SomeDirectoryName\
		///			becomes
		///		SomeFileIInQFrom.doc	to			C:\SomeDirectoryName\SomeFileInQFrom.doc
		/// </remarks>
		private string NormalizeToFileName ( 
			string fileNameFrom ,
			string fileNameTo )
		{
			//
			// if file name only (no directory prefix) or the to name is a directory,
			// tack on the file name.
			//
			// GetFileName returns empty when the path ends in a separator, so "C:\Out\" with
			// "C:\In\a.doc" gives "C:\Out\a.doc".
			if ( Path.GetFileName ( fileNameTo ) == string.Empty ) 
				return Path.Combine ( fileNameTo , Path.GetFileName ( fileNameFrom ) ) ;
			
			//
			// to name is a directory, add the file name
			//
			if ( Directory.Exists ( fileNameTo ) )
				return Path.Combine ( fileNameTo , Path.GetFileName ( fileNameFrom )  ) ;

			// A path that is not an existing directory is taken as the full target file name, e.g.
			// "C:\Out\b.doc" is used as it is.
			return fileNameTo ;
		}
		/// <summary>
		/// Copies the files matching the source name to the destination
		/// </summary>
		public void CopyFile ( 
			string filenameFrom , 
			string filenameTo , 
			bool overwrite ) 
		{
			//
			// validate input
			//
			if ( filenameFrom == null || filenameFrom.Length == 0 ) 
				throw new ArgumentException ( "The filenameFrom was not specified." ) ;

			if ( filenameTo == null || filenameTo.Length == 0 ) 
				throw new ArgumentException ( "The filenameTo was not specified." ) ;

			// Remove file:// prefix from names, if present
			if ( filenameFrom.ToLower ().StartsWith ( "file://" ) )
				filenameFrom = filenameFrom.Substring ( "file://".Length ) ;
			if ( filenameTo.ToLower ().StartsWith ( "file://" ) )
				filenameTo = filenameTo.Substring ( "file://".Length ) ;

			// Compared case-insensitively, as Windows compares file names. Only identical strings
			// are caught, not two spellings of the same path, such as a relative and a full one.
			if ( filenameFrom.ToLower () == filenameTo.ToLower () )
				throw new ArgumentException ( "The from and to file names are the same" ) ;

			//
			// copy from globbed source file set to target
			//
			try
			{
				// With no directory part, the pattern is matched in the current directory.
				string		directoryFrom = Path.GetDirectoryName ( filenameFrom ) ;
				if ( directoryFrom == null || directoryFrom.Length == 0 ) directoryFrom = @".\" ;

				// The file name part may hold * and ? wildcards, matched only inside directoryFrom
				// and not in subdirectories. "C:\In\*.doc" searches "C:\In" for "*.doc".
				string [] filelist = Directory.GetFiles ( directoryFrom , Path.GetFileName ( filenameFrom ) ) ;
				// A pattern that matches nothing is an error rather than a silent no-op.
				if ( filelist.Length == 0 )
				{
					throw new ArgumentException ( "No files match FROM parameter '" + filenameFrom + "'" ) ;
				}

				// With several matches, filenameTo should be a directory. Otherwise every match
				// maps to the same target, and with overwrite false the second copy throws.
				for ( int i = 0 ; i < filelist.Length ; i++ )
				{
					// Progress goes to the console, not to a job log.
					Console.WriteLine ( "file#{0}:{1}" , i , Path.GetFullPath ( filelist[i] ) ) ;

					// see if directory needs the file name tacked onto it
					// FileTo will be the file name if the name is just a file name or it is a directory
					string		fileNameTo = NormalizeToFileName ( filelist[i] , filenameTo ) ;

					//
					// copy from the full source path
					//
					File.Copy ( Path.GetFullPath ( filelist[i] ) , fileNameTo , overwrite ) ; 
				}
			} 
			catch ( Exception x ) 
			{
				// Exception - transfer failed.
				throw x ;
			}
		}

		///	<summary>Remove a file from the file system </summary>
		///	<param name="filename">name of the file to delete</param>
		///	<exception cref="System.Exception">error condition in deleting file</exception>
		public void DeleteFile ( string filename ) 
		{
			// Unlike CopyFile, the name is taken literally. No wildcard expansion takes place.
			if ( filename == null || filename.Length == 0 ) 
				throw new ArgumentException ( "The filename to delete was not specified." ) ;

			//
			// remove File:// prefix from file name
			//
			if ( filename.ToLower ().StartsWith ( "file://" ) ) 
				filename = filename.Substring ( "file://".Length ) ;
			Console.WriteLine ( "filename={0}" , filename ) ;

			try
			{
				// Deleting a file that does not exist is not an error.
				if ( File.Exists ( filename ) ) 
					File.Delete ( filename ) ;
			}
			catch ( Exception x ) 
			{
				throw x ;
			}
		}

		///	<summary>Move a file within the file system</summary>
		///	<param name="filenameFrom">name of the file to move</param>
		///	<param name="filenameTo">destination of the move</param>
		///	<param name="overwrite">yes, if destination file should be overwritten</param>
		///	<exception cref="System.Exception">error condition in moving file</exception>
		public void MoveFile ( 
			string filenameFrom , 
			string filenameTo , 
			bool overwrite ) 
		{
			if ( filenameFrom == null || filenameFrom.Length == 0 ) 
				throw new ArgumentException ( "The filenameFrom was not specified." ) ;

			if ( filenameTo == null || filenameTo.Length == 0 ) 
				throw new ArgumentException ( "The filenameTo was not specified." ) ;

			//
			// remove File:// prefix from file name
			//
			if ( filenameFrom.ToLower ().StartsWith ( "file://" ) ) 
				filenameFrom = filenameFrom.Substring ( "file://".Length ) ;
			// Echoed to the console before the move is attempted.
			Console.WriteLine ( "filenameFrom={0}" , filenameFrom ) ;

			if ( filenameTo.ToLower ().StartsWith ( "file://" ) ) 
				filenameTo = filenameTo.Substring ( "file://".Length ) ;
			Console.WriteLine ( "filenameTo={0}" , filenameTo ) ;
			try
			{
				// see if directory needs the file name tacked onto it
				// FileTo will be the file name if the name is just a file name or it is a directory
				string		fileNameTo = NormalizeToFileName ( filenameFrom , filenameTo ) ;

				// File.Move on .NET Framework cannot overwrite, so an existing target is moved
				// aside first, put back if the move fails and deleted once it has succeeded.
				string		fileNameAside = null ;
				if ( File.Exists ( fileNameTo ) )
				{
					if ( overwrite )
						File.Move ( fileNameTo , fileNameAside = fileNameTo + "." + Guid.NewGuid ().ToString ( "N" ) ) ;
					else
						throw new IOException ( "File '" + fileNameTo + "' already exists" ) ;
				}
				// Only a single file moves. Unlike CopyFile, no wildcards are expanded.
				try
				{
					File.Move ( filenameFrom , fileNameTo ) ;
				}
				catch
				{
					if ( fileNameAside != null ) File.Move ( fileNameAside , fileNameTo ) ;
					throw ;
				}
				if ( fileNameAside != null ) File.Delete ( fileNameAside ) ;
			}
			catch ( Exception x )
			{
				throw x ;
			}
		}
		#endregion // IFileTransfer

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
					// CloseConnection does nothing for the local file system, so this only marks
					// the instance as disposed.
					CloseConnection () ;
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
