/*
 * Runs FileTransfer steps of type windows and ftp through jobs and checks return codes, logs and
 * the files left on disk and on a local FTP server, and calls FileTransferHTTP directly against a
 * local HTTP server. FileTransferJob builds the job: Folder fills the folder of process P, and Run
 * writes a job with one step whose Parameters element takes the given attributes and Parameter
 * sets. The FTP and HTTP test classes each share one server fixture across their tests, with
 * server files under the fixture's Root.
 */
using System.IO;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>Writes a job whose process P has one FileTransfer step and runs it</summary>
	public static class FileTransferJob
	{
		/// <summary>The process folder of P, holding the given files (each file's text is its name)</summary>
		public static string Folder(InstallTree tree, params string[] files)
		{
			string dir = Path.Combine(tree.ProcessFolder, "P");
			Directory.CreateDirectory(dir);
			// Each file holds its own name as text, so a test can tell which source reached a
			// destination.
			foreach (string file in files)
				File.WriteAllText(Path.Combine(dir, file), file);
			return dir;
		}

		public static RunResult Run(InstallTree tree, string job, string attributes, string sets)
		{
			// %ProcessFolder% in a set resolves to the folder of process P, as the checks on dir
			// show.
			tree.WriteJob(job, "<Jobs processFolder='" + tree.ProcessFolder + "'><Job id='" + job + "' description='d'>"
				+ "<Process id='P' description='p'><Steps><Step id='T' description='t' type='Process' programType='net' programName='FileTransfer'>"
				+ "<Parameters " + attributes + ">" + sets + "</Parameters></Step></Steps></Process></Job></Jobs>");
			return tree.Run(job);
		}
	}

	public class FileTransferWindowsTests
	{
		[Fact]
		public void CopiesMovesAndDeletesLocalFiles()
		{
			using (InstallTree tree = new InstallTree())
			{
				string dir = FileTransferJob.Folder(tree, "a.txt", "b.txt", "c1.log", "c2.log", "d.txt");
				Directory.CreateDirectory(Path.Combine(dir, "out"));
				File.WriteAllText(Path.Combine(dir, "out", "a.txt"), "old");
				// a.txt is copied over the older out/a.txt because overwrite is set, b.txt is
				// moved, the wildcard copies both .log files and d.txt is deleted; a target with
				// or without a trailing slash names the out folder.
				RunResult run = FileTransferJob.Run(tree, "W", "type='windows'",
					"<Parameter from='%ProcessFolder%/a.txt' to='%ProcessFolder%/out/' overwrite='true'/>"
					+ "<Parameter from='%ProcessFolder%/b.txt' to='%ProcessFolder%/out' action='move'/>"
					+ "<Parameter from='%ProcessFolder%/*.log' to='%ProcessFolder%/out'/>"
					+ "<Parameter from='%ProcessFolder%/d.txt' action='delete'/>");
				Assert.True(run.Output.Contains("with return code 0"), run + tree.JobLog("W"));
				Assert.Equal("a.txt", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));
				Assert.True(File.Exists(Path.Combine(dir, "a.txt")));
				Assert.True(File.Exists(Path.Combine(dir, "out", "b.txt")) && !File.Exists(Path.Combine(dir, "b.txt")));
				Assert.True(File.Exists(Path.Combine(dir, "out", "c1.log")) && File.Exists(Path.Combine(dir, "out", "c2.log")));
				Assert.False(File.Exists(Path.Combine(dir, "d.txt")));
			}
		}

		[Fact]
		public void UnmatchedSourceFailsTheStepOrWithContinueOnErrorWarns()
		{
			using (InstallTree tree = new InstallTree())
			{
				string dir = FileTransferJob.Folder(tree, "a.txt");
				// The first and third sets match nothing; the second copies a.txt to b.txt.
				string sets = "<Parameter from='%ProcessFolder%/none.txt' to='%ProcessFolder%/x.txt'/>"
					+ "<Parameter from='%ProcessFolder%/a.txt' to='%ProcessFolder%/b.txt'/>"
					+ "<Parameter from='%ProcessFolder%/none.txt' to='%ProcessFolder%/b.txt' action='move' overwrite='true'/>";
				RunResult failed = FileTransferJob.Run(tree, "W", "type='windows'", sets);
				// Without continueOnError the step stops at the first unmatched set with 16, so
				// the copy to b.txt never runs.
				Assert.True(failed.Output.Contains("with return code 16"), failed.ToString());
				Assert.Contains("No files match FROM parameter", tree.JobLog("W"));
				Assert.False(File.Exists(Path.Combine(dir, "b.txt")));

				RunResult warned = FileTransferJob.Run(tree, "C", "type='windows' continueOnError='true'", sets);
				// With continueOnError unmatched sets only warn, the code is 8, and the copy in
				// between runs.
				Assert.True(warned.Output.Contains("with return code 8"), warned.ToString());
				Assert.Equal("a.txt", File.ReadAllText(Path.Combine(dir, "b.txt")));
			}
		}
	}

	/// <summary>Local names hold a backslash (or start with file://); all others are server names</summary>
	public class FileTransferFtpTests : IClassFixture<FtpServer>
	{
		/// <summary>
		/// Ends in a space so further attributes can be appended.
		/// </summary>
		private const string Server = "type='ftp' ServerName='127.0.0.1' UserId='user' ";
		private readonly FtpServer ftp;

		public FileTransferFtpTests(FtpServer ftp)
		{
			this.ftp = ftp;
		}

		private string OnServer(string name)
		{
			// Maps a server path to its file under the fixture's root folder.
			return Path.Combine(ftp.Root, name);
		}

		[Fact]
		public void CopiesLocalFileToServerAndBack()
		{
			using (InstallTree tree = new InstallTree())
			{
				string dir = FileTransferJob.Folder(tree, "up.txt");
				RunResult run = FileTransferJob.Run(tree, "F", Server + "UserPassword='pass'",
					"<Parameter from='%ProcessFolder%\\up.txt' to='up.txt'/><Parameter from='up.txt' to='%ProcessFolder%\\back.txt'/>");
				Assert.True(run.Output.Contains("with return code 0"), run + tree.JobLog("F"));
				Assert.Equal("up.txt", File.ReadAllText(OnServer("up.txt")));
				Assert.Equal("up.txt", File.ReadAllText(Path.Combine(dir, "back.txt")));
			}
		}

		[Fact]
		public void MovesServerFileToLocalFolderAndFailsWhenTheServerKeepsTheSource()
		{
			using (InstallTree tree = new InstallTree())
			{
				string dir = FileTransferJob.Folder(tree);
				Directory.CreateDirectory(Path.Combine(dir, "in"));
				File.WriteAllText(OnServer("mv.txt"), "moved");
				// Passive='true' makes the same move in passive mode; the server copy must be gone
				// afterwards.
				RunResult run = FileTransferJob.Run(tree, "F", Server + "UserPassword='pass' Passive='true'",
					"<Parameter from='mv.txt' to='%ProcessFolder%\\in\\' action='move'/>");
				Assert.True(run.Output.Contains("with return code 0"), run + tree.JobLog("F"));
				Assert.Equal("moved", File.ReadAllText(Path.Combine(dir, "in", "mv.txt")));
				Assert.False(File.Exists(OnServer("mv.txt")));
				Assert.DoesNotContain("Content-Length", run.Output);

				File.WriteAllText(OnServer("kept.txt"), "kept");
				// The reader account's delete is refused, so the move fails with 16 and the server
				// keeps kept.txt.
				RunResult kept = FileTransferJob.Run(tree, "R", "type='ftp' ServerName='127.0.0.1' UserId='reader' UserPassword='pass'",
					"<Parameter from='kept.txt' to='%ProcessFolder%\\in\\' action='move'/>");
				Assert.True(kept.Output.Contains("with return code 16"), kept + tree.JobLog("R"));
				Assert.Contains("FTP Delete failed", tree.JobLog("R"));
				Assert.True(File.Exists(OnServer("kept.txt")));
			}
		}

		[Fact]
		public void CopyOntoExistingServerFileOrOfMissingOneFailsWithTheReason()
		{
			using (InstallTree tree = new InstallTree())
			{
				FileTransferJob.Folder(tree, "exists.txt");
				File.WriteAllText(OnServer("exists.txt"), "kept");
				// With no overwrite attribute the upload onto exists.txt fails, the download of a
				// missing file fails with the server's 550 reply, and continueOnError turns both
				// into a return code of 8.
				RunResult run = FileTransferJob.Run(tree, "F", Server + "UserPassword='pass' continueOnError='true'",
					"<Parameter from='%ProcessFolder%\\exists.txt' to='exists.txt'/><Parameter from='missing.txt' to='%ProcessFolder%\\m.txt'/>");
				Assert.True(run.Output.Contains("with return code 8"), run + tree.JobLog("F"));
				Assert.Contains("Destination file 'exists.txt' already exists.", tree.JobLog("F"));
				Assert.Contains("550 /missing.txt is not retrievable.", tree.JobLog("F"));
				Assert.Equal("kept", File.ReadAllText(OnServer("exists.txt")));
				Assert.DoesNotContain("Content-Length", run.Output);
			}
		}

		[Fact]
		public void WrongPasswordOrMissingServerNameFailsTheStep()
		{
			using (InstallTree tree = new InstallTree())
			{
				FileTransferJob.Folder(tree, "no.txt");
				string sets = "<Parameter from='%ProcessFolder%\\no.txt' to='no.txt'/>";
				RunResult wrong = FileTransferJob.Run(tree, "PW", Server + "UserPassword='wrong'", sets);
				Assert.True(wrong.Output.Contains("with return code 16"), wrong.ToString());
				// The server's 530 reply is written into the log.
				Assert.Contains("Unable to open Internet connection: 530 Authentication failed.", tree.JobLog("PW"));

				// Without ServerName the step fails before any transfer, so no.txt never reaches
				// the server.
				RunResult noServer = FileTransferJob.Run(tree, "NS", "type='ftp' UserId='user' UserPassword='pass'", sets);
				Assert.True(noServer.Output.Contains("with return code 16"), noServer.ToString());
				Assert.Contains("The server name was not specified", tree.JobLog("NS"));
				Assert.False(File.Exists(OnServer("no.txt")));
			}
		}
	}
}

namespace BRABEVIO.Process.Tests
{
	/// <summary>FileTransferHTTP's copy, which no step reaches, through the wininet stand-in</summary>
	public class FileTransferHttpTests : IClassFixture<HttpServer>
	{
		private readonly HttpServer http;

		public FileTransferHttpTests(HttpServer http)
		{
			this.http = http;
			// The library's .dll.config maps wininet.dll to libwininet.so beside the library.
			string stub = Path.Combine(Path.GetDirectoryName(typeof(BRABEVIO.ProcessCommon.IO.FileTransfer.FileTransferHTTP).Assembly.Location), "libwininet.so");
			if (!File.Exists(stub))
				File.Copy(Path.Combine(InstallTree.BuiltInstall(), "Process Engine", "JobLibrary", "libwininet.so"), stub);
		}

		[Fact]
		public void CopiesAServerFileAndFailsWithTheStatusForAMissingOne()
		{
			File.WriteAllText(Path.Combine(http.Root, "page.txt"), "served");
			string local = Path.Combine(http.Root, "copy.txt");
			using (BRABEVIO.ProcessCommon.IO.FileTransfer.IFileTransfer transfer = new BRABEVIO.ProcessCommon.IO.FileTransfer.FileTransferHTTP())
			{
				// The server name is given through Parameters before the connection is opened.
				transfer.Parameters = new System.Collections.Specialized.HybridDictionary();
				transfer.Parameters["ServerName"] = "127.0.0.1";
				transfer.OpenConnection();
				transfer.CopyFile("/page.txt", local, true);
				Assert.Equal("served", File.ReadAllText(local));
				// The second copy targets a missing file; the exception message carries the 404
				// status.
				System.Exception missing = Assert.ThrowsAny<System.Exception>(() => transfer.CopyFile("/none.txt", local, true));
				Assert.Contains("404", missing.Message);
			}
		}
	}
}
