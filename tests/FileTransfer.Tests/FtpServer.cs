using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace BRABEVIO.Process.Tests
{
	/// <summary>
	/// Debian's python3-pyftpdlib on 127.0.0.1:21 (the port FileTransferFTP uses) with user "user",
	/// password "pass" and a folder of its own, started for the ftp tests and killed after them.
	/// </summary>
	public class FtpServer : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "brabevio-ftp-" + Guid.NewGuid().ToString("N"));
		private readonly System.Diagnostics.Process server;

		public FtpServer()
		{
			Directory.CreateDirectory(Root);
			ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p 21 -w -u user -P pass -d \"" + Root + "\"");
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
				try { using (new TcpClient("127.0.0.1", 21)) break; }
				catch (SocketException) { if (i == 100) break; Thread.Sleep(100); }
			}
			if (server.HasExited)
				throw new InvalidOperationException("pyftpdlib did not start on 127.0.0.1:21");
		}

		public void Dispose()
		{
			server.Kill();
			server.WaitForExit();
			Directory.Delete(Root, true);
		}
	}
}
