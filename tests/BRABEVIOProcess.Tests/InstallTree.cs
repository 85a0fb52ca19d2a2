using System;
using System.Diagnostics;
using System.IO;

namespace BRABEVIO.Process.Tests
{
	/// <summary>
	/// A copy of the built install tree in a temporary folder: job files go to JobFiles, logs
	/// come out of LogFiles, and JobRunner.exe runs under Mono as a user would start it.
	/// </summary>
	public class InstallTree : IDisposable
	{
		public readonly string Root;
		public readonly string Temp;

		public InstallTree()
		{
			Root = Path.Combine(Path.GetTempPath(), "brabevio-" + Guid.NewGuid().ToString("N"));
			Temp = Path.Combine(Root, "temp");
			Directory.CreateDirectory(Path.Combine(Root, "JobFiles"));
			Directory.CreateDirectory(Temp);
			Copy(Path.Combine(BuiltInstall(), "Process Engine"), Path.Combine(Root, "Process Engine"));
		}

		/// <summary>The folder job files here name as processFolder</summary>
		public string ProcessFolder
		{
			get { return Path.Combine(Root, "Processes"); }
		}

		public string JobLibrary
		{
			get { return Path.Combine(Root, "Process Engine", "JobLibrary"); }
		}

		/// <summary>The repository's install folder, which the build fills</summary>
		public static string BuiltInstall()
		{
			for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
			{
				string candidate = Path.Combine(d.FullName, "install");
				if (File.Exists(Path.Combine(candidate, "Process Engine", "JobRunner.exe")))
					return candidate;
			}
			throw new FileNotFoundException("install/Process Engine/JobRunner.exe: build the solution first");
		}

		private static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		/// <summary>Writes JobFiles/&lt;name&gt;.xml</summary>
		public string WriteJob(string name, string xml)
		{
			string path = Path.Combine(Root, "JobFiles", name + ".xml");
			File.WriteAllText(path, xml);
			return path;
		}

		/// <summary>Runs JobRunner.exe in the install folder with the given arguments</summary>
		public RunResult Run(params string[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono");
			psi.Arguments = "\"" + Path.Combine(Root, "Process Engine", "JobRunner.exe") + "\"";
			foreach (string arg in args)
				psi.Arguments += " \"" + arg + "\"";
			psi.WorkingDirectory = Root;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["TEMP"] = Temp;
			using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
			{
				System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
				string output = p.StandardOutput.ReadToEnd();
				if (!p.WaitForExit(120000))
				{
					p.Kill();
					throw new TimeoutException("JobRunner did not end: " + output);
				}
				return new RunResult(p.ExitCode, output, error.Result);
			}
		}

		/// <summary>The text of every text job log of the job</summary>
		public string JobLog(string job)
		{
			string folder = Path.Combine(Root, "LogFiles", job);
			string text = "";
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder, "*.txt"))
					text += File.ReadAllText(file);
			return text;
		}

		public void Dispose()
		{
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}

	public class RunResult
	{
		public readonly int ExitCode;
		public readonly string Output;
		public readonly string Error;

		public RunResult(int exitCode, string output, string error)
		{
			ExitCode = exitCode;
			Output = output;
			Error = error;
		}

		public override string ToString()
		{
			return "exit " + ExitCode + "\n" + Output + "\n" + Error;
		}
	}
}
