/*
 * Starts aiosmtpd under python3 for the tests that share it and returns once its port accepts a
 * connection. It finds each stored message by its X-RcptTo header line, and finally stops the
 * process and removes the Maildir.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace BRABEVIO.Process.Tests
{
	/// <summary>
	/// Debian's aiosmtpd on 127.0.0.1:25 (the port the code's mail client uses), keeping each
	/// message it receives as a file of a new Maildir.
	/// </summary>
	public class SmtpServer : IDisposable
	{
		private readonly string maildir = Path.Combine(Path.GetTempPath(), "smtp-" + Guid.NewGuid().ToString("N"));
		private readonly System.Diagnostics.Process server;

		public SmtpServer()
		{
			ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox \"" + maildir + "\"");
			psi.UseShellExecute = false;
			server = System.Diagnostics.Process.Start(psi);
			// Polls up to 101 times, 100 ms apart, which is about ten seconds. An opened
			// connection means the server is ready, and a process that has exited fails at once.
			for (int i = 0; ; i++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", 25)) return;
				}
				catch (SocketException)
				{
					if (server.HasExited || i == 100) throw new InvalidOperationException("aiosmtpd did not answer on 127.0.0.1:25");
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>The messages received for the recipient</summary>
		public List<string> MessagesTo(string to)
		{
			List<string> found = new List<string>();
			foreach (string file in Directory.GetFiles(Path.Combine(maildir, "new")))
			{
				string text = File.ReadAllText(file);
				// The match covers the whole header line, so "a@localhost" does not match an
				// address that merely ends with it, such as "ba@localhost".
				if (text.Contains("\nX-RcptTo: " + to + "\n"))
					found.Add(text);
			}
			return found;
		}

		public void Dispose()
		{
			if (!server.HasExited) server.Kill();
			server.WaitForExit();
			server.Dispose();
			// A failure to delete the Maildir is ignored, so disposal does not throw.
			try { Directory.Delete(maildir, true); } catch (IOException) { }
		}
	}
}
