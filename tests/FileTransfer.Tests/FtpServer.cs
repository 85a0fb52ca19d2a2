using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace BRABEVIO.Process.Tests
{
	/// <summary>
	/// Debian's python3-pyftpdlib on 127.0.0.1:21 (the port FileTransferFTP uses) with user "user",
	/// a read-only user "reader" (both with password "pass") and a folder of its own, started for
	/// the ftp tests and killed after them.
	/// </summary>
	public class FtpServer : PythonServer
	{
		public FtpServer() : base("-c \"import sys; from pyftpdlib.authorizers import DummyAuthorizer; from pyftpdlib.handlers import FTPHandler; from pyftpdlib.servers import FTPServer; "
			+ "a = DummyAuthorizer(); a.add_user('user', 'pass', sys.argv[1], perm='elradfmwMT'); a.add_user('reader', 'pass', sys.argv[1], perm='elr'); "
			+ "FTPHandler.authorizer = a; FTPServer(('127.0.0.1', 21), FTPHandler).serve_forever()\" \"{0}\"", 21)
		{
		}
	}

	/// <summary>
	/// Python's http.server on 127.0.0.1:80 (the port FileTransferHTTP uses) serving a folder of its own.
	/// </summary>
	public class HttpServer : PythonServer
	{
		public HttpServer() : base("-m http.server 80 --bind 127.0.0.1 --directory \"{0}\"", 80)
		{
		}
	}

	/// <summary>
	/// A server run by /usr/bin/python3 on 127.0.0.1 for a folder of its own ({0} in the arguments).
	/// </summary>
	public class PythonServer : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "brabevio-server-" + Guid.NewGuid().ToString("N"));
		private readonly System.Diagnostics.Process server;

		public PythonServer(string arguments, int port)
		{
			Directory.CreateDirectory(Root);
			ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", String.Format(arguments, Root));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			server = System.Diagnostics.Process.Start(psi);
			server.OutputDataReceived += delegate { };
			server.ErrorDataReceived += delegate { };
			server.BeginOutputReadLine();
			server.BeginErrorReadLine();
			for (int i = 0; ; i++)
			{
				try { using (new TcpClient("127.0.0.1", port)) break; }
				catch (SocketException) { if (i == 100) break; Thread.Sleep(100); }
			}
			if (server.HasExited)
				throw new InvalidOperationException(psi.Arguments + " did not start on 127.0.0.1:" + port);
		}

		public void Dispose()
		{
			server.Kill();
			server.WaitForExit();
			Directory.Delete(Root, true);
		}
	}
}
