using System;
using System.Collections ;
using System.Collections.Specialized ;
using System.Runtime.InteropServices;
using System.Text ;
using BRABEVIO.Process.Interfaces ;
using BRABEVIO.ProcessCommon.Trace ;

namespace BRABEVIO.ProcessCommon.IO.FileTransfer
{
	/// <summary>
	/// Implement FTP/HTTP support
	/// </summary>
	public class FileTransferHTTP : IFileTransfer
	{
		///	<summary>Last call to Dispose() was called?</summary>
		private bool disposed = false ;

		/// <summary>Parameters</summary>
		private System.Collections.Specialized.HybridDictionary parameterList = new System.Collections.Specialized.HybridDictionary() ;

		/// <summary>FS server session handle, 0 means no session</summary>
		private IntPtr handleSession = IntPtr.Zero ;

		///	<summary>FS server connect handle, 0 means no connection</summary>  
		private IntPtr handleConnection = IntPtr.Zero;

		/// <summary>
		/// Private holder for the WinINet and Kernel32 declarations, their constants and the
		/// helpers that turn error codes into text. Every member is static.
		/// </summary>
		private sealed class Win32API
		{
			/// <summary>
			/// Has no state to set up, because all members are static.
			/// </summary>
			public Win32API()
			{			
			}

			/// <summary>FileAttributes flags - used by FtpGetFile to set local file attributes</summary>
			///	<remarks>no standard file attributes specified</remarks>
			public const uint  FILE_ATTRIBUTE_NORMAL							= 0x00000080 ;

			///	<summary>FormatMessage flags</summary>
			///	<remarks>indicates the function should search the system message table</remarks>
			public const int FORMAT_MESSAGE_FROM_SYSTEM							= 0x00001000 ;

			///	<summary>FTP transfer type</summary>
			///	<remarks>transfer in ASCII (text) format</remarks>
			public const uint FTP_TRANSFER_TYPE_ASCII							= 0x00000001 ;

			///	<summary>FTP transfer type</summary>
			///	<remarks>transfer in binary (image) format</remarks>
			public const uint FTP_TRANSFER_TYPE_BINARY							= 0x00000002 ;


			///	<summary>InternetOpen type</summary>
			///	<remarks>use the pre-configured proxy settings in the queried registry setting</remarks>
			public const uint INTERNET_OPEN_TYPE_PRECONFIG						= 0 ;

			///	<summary>InternetOpen type</summary>
			///	<remarks>do not use a proxy, go direct</remarks>
			public const uint INTERNET_OPEN_TYPE_DIRECT							= 1 ;

			///	<summary>InternetOpen type (INTERNET_OPEN_TYPE_PRECONFIG_WITH_NO_AUTOPROXY from www.microsoft.com)</summary>
			///	<remarks>Introduced in 5.0</remarks>
			public const uint INTERNET_OPEN_TYPE_PRECONFIG_WITH_NO_AUTOPROXY	= 2 ;

			///	<summary>InternetOpen/InternetOpenUrl proxy override typee</summary>
			///	<remarks>use a proxy for connections</remarks>
			public const uint INTERNET_OPEN_TYPE_PROXY							= 3 ;


			#region Internet "Service"



			///	<summary>InternetConnect service type</summary>
			///	<remarks>FTP service</remarks>
			public const uint INTERNET_SERVICE_FTP								= 1 ;

			///	<summary>InternetConnect service type</summary>
			///	<remarks>gopher service</remarks>
			public const uint INTERNET_SERVICE_GOPHER							= 2 ;

			///	<summary>InternetConnect service type</summary>
			///	<remarks>HTTP service</remarks>
			public const uint INTERNET_SERVICE_HTTP								= 3 ;
			#endregion

			#region Internet Default ports



			/// <summary>Internet default FTP port number</summary>
			///	<remarks>Microsoft 2/10/2004</remarks>
			public const uint INTERNET_DEFAULT_FTP_PORT							= 21 ;

			/// <summary>Internet default gopher port number</summary>
			///	<remarks>Microsoft 2/10/2004</remarks>
			public const uint INTERNET_DEFAULT_GOPHER_PORT						= 70 ;

			/// <summary>Internet default HTTP port number</summary>
			///	<remarks>Microsoft 2/10/2004</remarks>
			public const uint INTERNET_DEFAULT_HTTP_PORT						= 80 ;

			/// <summary>Internet default HTTPS port number</summary>
			///	<remarks>Microsoft 2/10/2004</remarks>
			public const uint INTERNET_DEFAULT_HTTPS_PORT						= 443 ;

			/// <summary>Internet default socks port number</summary>
			///	<remarks>Microsoft 2/10/2004</remarks>
			public const uint INTERNET_DEFAULT_SOCKS_PORT						= 1080 ;

			/// <summary>Invalid Internet port number</summary>
			///	<remarks>Microsoft 2/10/2004</remarks>
			public const uint INTERNET_INVALID_PORT_NUMBER						= 0 ;
			#endregion

			/// <summary>InternetConnect flag</summary>
			///	<remarks>use passive semantics</remarks>
			public const uint INTERNET_FLAG_PASSIVE								= 0x08000000 ;

			///	<summary>HttpQueryInfo info level: the status code of the response</summary>
			public const uint HTTP_QUERY_STATUS_CODE							= 19 ;

			///	<summary>HttpQueryInfo modifier: return the value as a 32-bit number</summary>
			public const uint HTTP_QUERY_FLAG_NUMBER							= 0x20000000 ;


			///	<summary>For operation on remote files, create a corresponding local file</summary>
			///	<param name="hConnect">Internet handle to FTP session</param>
			///	<param name="lpszRemoteFile">the name of the remote file</param>
			///	<param name="lpszNewFile">the name of the new local file</param>
			///	<param name="fFailIfExists">TRUE = do not overwrite an existing file, FALSE = overwrite</param>
			///	<param name="dwFlagsAndAttributes">file attribute flags (FILE_ATTRIBUTE_XXX from CreateFile)</param>
			///	<param name="dwFlags">flags that specify conditions during data transfer (FTP_TRANSFER_TYPE_XXX)</param>
			///	<param name="dwContext">Application-defined context value for the enumeration</param>
			///	<returns>true = success, false, call GetLastError</returns>
			///	<remarks>http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wininet/wininet/ftpgetfile.asp</remarks>
			[return: MarshalAs(UnmanagedType.Bool)]
			[DllImport ( "wininet.dll" , SetLastError=true , CharSet=CharSet.Auto )]
			public static extern bool FtpGetFile (
				IntPtr		hConnect , 
				string		lpszRemoteFile , 
				string		lpszNewFile , 
				bool		fFailIfExists , 
				uint		dwFlagsAndAttributes , 
				uint		dwFlags , 
				uint 		dwContext ) ;

			///	<param name="hConnect">Internet handle to FTP session</param>
			///	<param name="lpszLocalFile">pointer to a null-terminated string that (optionally) contains the name of a local file to transfer</param>
			///	<param name="lpszNewRemoteFile">pointer to a null-terminated string specifying the name of the remote file</param>            
			[return: MarshalAs(UnmanagedType.Bool)]
			[DllImport ( "wininet.dll" , SetLastError=true , CharSet=CharSet.Auto )]
			public static extern bool FtpPutFile (
				IntPtr			hConnect , 
				string			lpszLocalFile , 
				string			lpszNewRemoteFile ,
				uint			dwFlags ,
				uint			dwContext ) ;

			///	<summary>Creates an HTTP request handle</summary>
			///	<param name="hConnect">Internet handle to HTTP session</param>
			///	<param name="lpszVerb">verb to use in the request, e.g. "GET"</param>
			///	<param name="lpszObjectName">name of the target object of the verb, e.g. a file's path on the server</param>
			///	<param name="lpszVersion">HTTP version, null = HTTP/1.1</param>
			///	<param name="lpszReferrer">URL of the document the object came from, null = none</param>
			///	<param name="lplpszAcceptTypes">media types accepted, IntPtr.Zero = no Accept header</param>
			///	<param name="dwFlags">Internet options (INTERNET_FLAG_XXX)</param>
			///	<param name="dwContext">Application-defined context value</param>
			///	<returns>request handle, IntPtr.Zero = error - call GetLastError</returns>
			[DllImport ( "wininet.dll" , SetLastError=true , CharSet=CharSet.Auto )]
			public static extern IntPtr HttpOpenRequest (
				IntPtr		hConnect , 
				string		lpszVerb , 
				string		lpszObjectName , 
				string		lpszVersion , 
				string		lpszReferrer , 
				IntPtr		lplpszAcceptTypes , 
				uint		dwFlags , 
				uint		dwContext ) ;

			///	<summary>Sends a request to the HTTP server</summary>
			///	<returns>true = sent and answered (whatever the status), false, call GetLastError</returns>
			[return: MarshalAs(UnmanagedType.Bool)]
			[DllImport ( "wininet.dll" , SetLastError=true , CharSet=CharSet.Auto )]
			public static extern bool HttpSendRequest (
				IntPtr		hRequest , 
				string		lpszHeaders , 
				uint		dwHeadersLength , 
				IntPtr		lpOptional , 
				uint		dwOptionalLength ) ;

			///	<summary>Retrieves header information of a request, here the status code as a number</summary>
			[return: MarshalAs(UnmanagedType.Bool)]
			[DllImport ( "wininet.dll" , SetLastError=true , CharSet=CharSet.Auto )]
			public static extern bool HttpQueryInfo (
				IntPtr		hRequest , 
				uint		dwInfoLevel , 
				ref uint	lpBuffer , 
				ref uint	lpdwBufferLength , 
				ref uint	lpdwIndex ) ;

			///	<summary>Reads data from a request handle</summary>
			///	<returns>true = success (0 bytes read at the end of the data), false, call GetLastError</returns>
			[return: MarshalAs(UnmanagedType.Bool)]
			[DllImport ( "wininet.dll" , SetLastError=true )]
			public static extern bool InternetReadFile (
				IntPtr		hFile , 
				[Out] byte []	lpBuffer , 
				uint		dwNumberOfBytesToRead , 
				out uint	lpdwNumberOfBytesRead ) ;

			///	<summary>Closes a single Internet handle</summary>
			///	<param name="hInternet">Internet handle</param>
			///	<returns>TRUE has succeeded, FALSE if an error occurred</returns>
			///	<remarks>http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wininet/wininet/internetclosehandle.asp</remarks>
			[return: MarshalAs(UnmanagedType.Bool)]
			[DllImport("wininet.dll" , CharSet=CharSet.Auto )]
			public static extern bool InternetCloseHandle ( IntPtr	hInternet ) ;

			///	<summary>Retrieves the system's Internet connection state</summary>
			///	<param name="lpdwFlags">flags indicating the modem status</param>
			///	<param name="dwReserved">reserved; must be 0</param>
			///	<returns>true = connected, false = not connected or error - call GetLastError</returns>
			///	<remarks>http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wininet/wininet/internetgetconnectedstate.asp</remarks>
			[return: MarshalAs(UnmanagedType.Bool)]
			[DllImport ( "wininet.dll" , CharSet=CharSet.Auto )]
			public static extern  bool InternetGetConnectedState (
				ref uint		lpdwFlags,
				uint			dwReserved ) ;

			///	<summary>Opens an FTP/..., HTTP, or gopher session for a given site</summary>
			///	<param name="hInternet">Internet handle</param>
			///	<param name="lpszServerName">domain name of the FS server to connect to</param>
			///	<param name="nServerPort">server port, use on of the Internet default ports</param>
			///	<param name="lpszUsername">username to log on with, null if anonymous FTP session is to be established</param>
			///	<param name="lpszPassword">password to log on with, NULL/null = use machine id, "-" = no password</param>
			///	<param name="dwService">service to access (INTERNET_SERVICE_XXX)</param>
			///	<param name="dwFlags">flags that specify the mode for the FTP connection (INTERNET_FLAG_PASSIVE)</param>
			///	<param name="dwContext">Application-defined context value for the enumeration</param>
			///	<returns>handle to FTP session, NULL = error - call GetLastError</returns>
			///	<remarks>http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wininet/wininet/internetconnect.asp</remarks>
			[DllImport ( "wininet.dll" , SetLastError=true , CharSet=CharSet.Auto )]
			public static extern IntPtr InternetConnect (
				IntPtr		hInternet ,
				string		lpszServerName ,
				uint		nServerPort ,
				string		lpszUsername ,
				string		lpszPassword ,
				uint		dwService ,
				uint		dwFlags ,
				uint		dwContext ) ;

			/// <summary>
			/// Declared without SetLastError, so this call does not replace the Win32 error code
			/// saved by an earlier call. lpdwBufferLength holds the buffer size on the way in and
			/// the length written on the way out.
			/// </summary>
			[DllImport ( "wininet.dll" , CharSet=CharSet.Auto )]
			public static extern bool InternetGetLastResponseInfo (
				out			int		lpdwError ,
				StringBuilder		lpszBuffer ,
				ref	int		lpdwBufferLength ) ;


			///	<summary>Initializes an application's use of the WinInet functions</summary>
			///	<param name="lpszAgent">Specifies the name of the application or entity calling the WinInet functions</param>
			///	<param name="dwAccessType">Type of access required</param>
			///	<param name="lpszProxyName">name of the proxy to use (if not NULL or empty string)</param>
			///	<param name="lpszProxyBypass">optional list of host names or IP addresses, or both, that should not be routed through the proxy when the proxy is in use</param>
			///	<param name="dwFlags">Open modifier properties</param>
			///	<returns>handle to Internet session, NULL = error - call GetLastError() for extended error</returns>
			///	<remarks>http://msdn.microsoft.com/library/default.asp?url=/library/en-us/wininet/wininet/internetopen.asp</remarks>
			[DllImport ( "wininet.dll" , SetLastError = true , CharSet=CharSet.Auto )]
			public static extern IntPtr InternetOpen (
				string			lpszAgent, 
				uint			dwAccessType, 
				string			lpszProxyName, 
				string			lpszProxyBypass, 
				uint			dwFlags ) ;

			///	<summary>Format a message for display</summary>
			///	<param name="flags">flags specifies aspects of the formatting process</param> 
			///	<param name="source">Location of the message definition</param> 
			///	<param name="messageId">Message identifier for the requested message</param> 
			///	<param name="languageId">Language for the requested message</param> 
			///	<param name="buffer">output buffer</param> 
			///	<param name="size">specifies the maximum number of bytes to store in the output buffer</param> 
			///	<param name="arguments">Array of values that are used as insert values in the formatted message</param> 
			[DllImport("Kernel32" , CharSet=CharSet.Auto )]
			public static extern int FormatMessage (
				int			flags ,
				IntPtr		source ,
				int			messageId ,
				int			languageId ,
				StringBuilder		buffer ,
				int			size ,
				IntPtr		arguments ) ;

			///	<summary>Return a message for a return code</summary>
			///	<param name="rc">return code</param>
			///	<returns>string describing the return code</returns>
			public static string MessageFromRC (
				int			rc )
			{
				// Capacity is passed as the size limit, so the call writes no more than the buffer
				// holds.
				StringBuilder		buffer = new StringBuilder ( 1024 ) ;
				// Language id 0 lets the system pick the language. The return value is ignored,
				// and a missing message shows up as an empty buffer instead.
				FormatMessage ( FORMAT_MESSAGE_FROM_SYSTEM , IntPtr.Zero , rc , 0 , buffer , buffer.Capacity , IntPtr.Zero ) ;
				// Nothing is written when the system has no text for rc, so an empty buffer means
				// no message was found.
				if ( buffer.Length == 0 )
					return "No system message available." ;
				return buffer.ToString () ;
			}

			/// <summary>Gets a description for the last Win32 error</summary>
			///	<returns>description of the last error</returns>
			public static string GetLastErrorMessage ()
			{
				StringBuilder		buffer = new StringBuilder ( 1024 ) ;
				// GetLastWin32Error returns the code saved by the last call declared with
				// SetLastError=true. Calls declared without it, such as
				// InternetGetLastResponseInfo or InternetCloseHandle, leave that code unchanged.
				FormatMessage ( FORMAT_MESSAGE_FROM_SYSTEM , IntPtr.Zero , Marshal.GetLastWin32Error () , 0 , buffer , buffer.Capacity , IntPtr.Zero ) ;
				if ( buffer.Length == 0 )
					return "No system message available." ;
				return buffer.ToString () ;
			}

			///	<summary>Gets the last Internet response</summary>
			///	<returns>string describing the last response, for example, "ERROR_INTERNET_OUT_OF_HANDLES"</returns>
			public static string GetLastInternetMessage ()
			{
				// Server responses can run over several lines, so this buffer is larger than the
				// FormatMessage ones.
				StringBuilder		buffer = new StringBuilder ( 8 * 1024 ) ;
				// capacity is passed by ref and updated by the call. responseError receives the response
				// error code, which is discarded.
				int					capacity = buffer.Capacity , responseError ;
				// The return value is ignored, so when no response text is written the caller gets
				// an empty string.
				InternetGetLastResponseInfo ( out responseError , buffer , ref capacity ) ;
				return buffer.ToString () ;
			}
		}

		#region IFileTransfer Members

		///	<summary>Parmeter list</summary>
		///	<remarks> Parameters allowed
		///		ServerName - name of computer running FTP server (i.e. ftp://) (Required)
		///		UserId - login user id (Optional)
		///		UserPassword - login password (Optional)
		///		OpenType - type of access (OpenType - for InternetOpen)
		///			Preconfig - use IE configuration (default)
		///			Direct - connect directly to internet (no proxy)
		///			NoAutoProxy - Preconfig with no auto proxy (see Windows docs)
		///			Proxy - connect via proxy server - see ProxyServer and ProxyServerBypass
		///		ProxyServer - name of proxy server
		///		ProxyServerBypass - host names of IP addresses that don't use the proxy server
		///		Passive - for FTP, use passive mode (no FTP port info exchange)
		///		TransferType - for FTP, Ascii or Binary transfer - default binary (image)
		/// </remarks>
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
			// Names are matched case-insensitively by lowering both sides, so "servername" finds
			// "ServerName". The scan is linear, and if two keys differ only in case, the first one
			// enumerated wins.
			string		nameTest = parameterName.ToLower () ;
			foreach ( DictionaryEntry scan in this.parameterList )
			{
				// Values must be non-null, because ToString is called on them.
				if ( scan.Key.ToString ().ToLower () == nameTest ) 
					return scan.Value.ToString () ;
			}
			// null means "not set". Callers apply their own defaults or reject the missing value.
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
				// Anything other than "true" or "yes" in any case, including "1" or "on", reads as
				// false rather than as defaultValue.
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

			//
			// CloseConnection if already opened
			//
			if ( this.handleConnection != IntPtr.Zero || this.handleSession != IntPtr.Zero ) 
				CloseConnection () ;

			// A missing or unrecognised OpenType falls back to the preconfigured settings.
			uint		openType = Win32API.INTERNET_OPEN_TYPE_PRECONFIG ;
			string		openTypeTest = GetParameterValue ( "OpenType" ) ;
			if ( openTypeTest != null )
			{
				// The comparison ignores case. A value that matches no branch keeps the
				// preconfigured default.
				if ( openTypeTest.ToLower () == "preconfig" ) openType = Win32API.INTERNET_OPEN_TYPE_PRECONFIG ;
				else if ( openTypeTest.ToLower () == "direct" ) openType = Win32API.INTERNET_OPEN_TYPE_DIRECT ;
				else if ( openTypeTest.ToLower () == "noautoproxy" ) openType = Win32API.INTERNET_OPEN_TYPE_PRECONFIG_WITH_NO_AUTOPROXY ;
				else if ( openTypeTest.ToLower () == "proxy" ) openType = Win32API.INTERNET_OPEN_TYPE_PROXY ;
			}
			bool		passive = GetParameterValueBoolean ( "Passive" , false ) ;
			// Proxy name and bypass list go to InternetOpen unchanged and stay null when not
			// given.
			string		proxy = GetParameterValue ( "ProxyServer" ) ;
			string		proxyBypass = GetParameterValue ( "ProxyServerBypass" ) ;
			string		server = GetParameterValue ( "ServerName" ) ;
			// An empty ServerName is rejected as well as a missing one.
			if ( server == null || server.Length == 0 ) 
				throw new ArgumentNullException ( "The server name has not been specified" ) ;
			// UserId and UserPassword may be null and are passed to InternetConnect as they are.
			string		userid = GetParameterValue ( "UserId" ) ;
			string		password = GetParameterValue ( "UserPassword" ) ;

			// From here on a handle may already be open, so the catch closes everything before the
			// exception leaves.
			try
			{
				//
				// open session
				//
				this.handleSession = Win32API.InternetOpen ( "BRABEVIO" , openType , proxy , proxyBypass , 0 ) ;
				// A zero handle means InternetOpen failed.
				if ( this.handleSession == IntPtr.Zero )
					throw new Exception ( "Unable to open Internet session: " + Win32API.GetLastErrorMessage () ) ;

				//
				// connect to server
				//
				uint		flags = 0 ;
				// Passive is the only connect flag this method ever sets.
				if ( passive ) flags = Win32API.INTERNET_FLAG_PASSIVE ;
				// Port and service are fixed to the HTTP values (port 80), so ServerName supplies
				// only the host.
				this.handleConnection = Win32API.InternetConnect ( 
					this.handleSession ,
					server ,
					Win32API.INTERNET_DEFAULT_HTTP_PORT ,
					userid ,
					password ,
					Win32API.INTERNET_SERVICE_HTTP ,
					flags ,
					0 ) ;
				// The response is traced before the handle is checked, so it is logged whether the
				// connect succeeded or failed.
				BRABEVIOTrace.WriteEntry ( 
					"Connect server response: {0}" , 
					Win32API.GetLastInternetMessage () ) ;
				if ( this.handleConnection == IntPtr.Zero )
					throw new Exception ( "Unable to open Internet connection: " + Win32API.GetLastInternetMessage () ) ;
			}
			catch ( Exception x )
			{
				// Zeroes both handles, so a later OpenConnection starts from a clean state.
				CloseConnection () ;
				throw x ;
			}
		}

		///	<summary>Close network connection</summary>
		///	<remarks>call even in error conditions to release resources</remarks>
		public void CloseConnection ()
		{
			//
			// close connection, before the session it belongs to
			//
			if ( this.handleConnection != IntPtr.Zero )
			{
				Win32API.InternetCloseHandle ( this.handleConnection ) ;
				this.handleConnection = IntPtr.Zero ;
			}

			//
			// close session
			//
			if ( this.handleSession != IntPtr.Zero ) 
			{
				// The handle is closed only when set, and the result of InternetCloseHandle is
				// ignored.
				Win32API.InternetCloseHandle ( this.handleSession ) ;
				// Zeroing the handle makes repeated CloseConnection calls harmless. OpenConnection
				// and CopyFile also test this field to see whether a connection is open.
				this.handleSession = IntPtr.Zero ;
			}
		}

		///	<summary>Retrieves a file from the Internet resource</summary>
		///	<param name="filenameFrom">name of resource for source of transfer</param>
		///	<param name="filenameTo">destination of transfer</param>
		///	<param name="overwrite">true if existing file to local file system should be overwritten</param>
		///	<exception cref="System.Exception">error condition in file transfer</exception>
		public void CopyFile ( 
			string filenameFrom , 
			string filenameTo , 
			bool overwrite ) 
		{
			//
			// establish connection should be call before file transfer
			//
			if ( this.handleConnection == IntPtr.Zero ) 
				throw new ArgumentException ( "The connection has not been opened" ) ;

			// Only null is rejected here. Empty names are passed on to HttpOpenRequest.
			if ( filenameFrom == null ) 
				throw new ArgumentException ( "The filenameFrom was not specified." ) ;

			if ( filenameTo == null ) 
				throw new ArgumentException ( "The filenameTo was not specified." ) ;

			try 
			{
				// Binary is the default. Only "ascii" in any case selects ASCII, and every other
				// value means binary.
				uint		transferType = Win32API.FTP_TRANSFER_TYPE_BINARY ;
				string		transferTypeTest = GetParameterValue ( "TransferType" ) ;
				if ( transferTypeTest != null && transferTypeTest.ToLower () == "ascii" )
					transferType = Win32API.FTP_TRANSFER_TYPE_ASCII ;
				else
					transferType = Win32API.FTP_TRANSFER_TYPE_BINARY ;

				// The connection is an HTTP one, which FtpGetFile refuses, so the file is requested
				// with a GET. The transfer type is passed as the request's
				// INTERNET_FLAG_TRANSFER_ASCII/BINARY flag, which has the same value.
				IntPtr		request = Win32API.HttpOpenRequest ( this.handleConnection , "GET" , filenameFrom , null , null , IntPtr.Zero , transferType , 0 ) ;
				try
				{
					uint		status = 0 , size = 4 , index = 0 ;
					// On failure the Win32 text is read first and still reflects the failed call,
					// because the calls made in between are declared without SetLastError.
					if ( request == IntPtr.Zero || ! Win32API.HttpSendRequest ( request , null , 0 , IntPtr.Zero , 0 ) 
						|| ! Win32API.HttpQueryInfo ( request , Win32API.HTTP_QUERY_STATUS_CODE | Win32API.HTTP_QUERY_FLAG_NUMBER , ref status , ref size , ref index ) )
						throw new Exception ( "Unable to transfer file: " + Win32API.GetLastErrorMessage () + "\n" + Win32API.GetLastInternetMessage () ) ;
					if ( status != 200 )
						throw new Exception ( "Unable to transfer file: HTTP status " + status ) ;
					// Without overwrite an existing local file is not replaced (CreateNew throws).
					using ( System.IO.FileStream file = new System.IO.FileStream ( filenameTo , overwrite ? System.IO.FileMode.Create : System.IO.FileMode.CreateNew ) )
					{
						byte []		buffer = new byte [ 8192 ] ;
						uint		read ;
						do
						{
							if ( ! Win32API.InternetReadFile ( request , buffer , (uint) buffer.Length , out read ) )
								throw new Exception ( "Unable to transfer file: " + Win32API.GetLastErrorMessage () ) ;
							file.Write ( buffer , 0 , (int) read ) ;
						}
						while ( read > 0 ) ;
					}
				}
				finally
				{
					if ( request != IntPtr.Zero ) Win32API.InternetCloseHandle ( request ) ;
				}
			} 
			catch ( Exception x ) 
			{
				throw x ;
			}
		}

		///	<summary>Remove a file from the file system </summary>
		///	<param name="filename">name of the file to delete</param>
		///	<exception cref="System.Exception">error condition in deleting file</exception>
		public void DeleteFile ( string filename ) 
		{
		}

		///	<summary>Move a file</summary>
		///	<param name="filenameFrom">name of the file to move</param>
		///	<param name="filenameTo">destination of the move</param>
		///	<param name="overwrite">yes, if destination file should be overwritten</param>
		///	<exception cref="System.Exception">error condition in moving file</exception>
		public void MoveFile ( 
			string filenameFrom , 
			string filenameTo , 
			bool overwrite ) 
		{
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
					// CloseConnection runs only on the first Dispose(true). disposed is set in
					// every case, so OpenConnection refuses afterwards.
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
