/*
 * Runs a COM accounting component as a job step. Initialize reads the process folder and the data
 * source settings from configuration and creates the component instance. Execute sets the file and
 * data source properties on the instance, optionally logs them, calls its Account method and turns
 * the boolean result into an exit code. Execute fails with a message unless Initialize has run
 * first, and Dispose releases the instance.
 */
using System;

using BRABEVIO.Process.Interfaces;
using Globals = BRABEVIO.ProcessCommon.Global;

namespace BRABEVIO.Process.StepRunners
{
	public class StepRunComBRABEVIOAcct : JobStepRunner
	{
		private string DBDataSource = "";
		private string DBUser = "";
		private string DBPass = "";
		private bool disposed = false;
		private bool joblogShowStepOutput = true;
		private bool joblogShowStepParameters = true;
		private string processFolder = null;
		private ProcessCommon.Reflection.COMClassInstance instanceCOM = null;

        public StepRunComBRABEVIOAcct()
        { }

        public override void Initialize(ParameterItems configurationParameters)
		{
			processFolder = configurationParameters.GetSingleValue("processFolder");
			// Makes the folder end in a backslash, so "C:\proc" becomes "C:\proc\".
			if (!processFolder.EndsWith("\\"))
			{
				processFolder += "\\";
			}

			DBDataSource = configurationParameters.GetSingleValue("DataSourceName");
			DBUser = configurationParameters.GetSingleValue("DataSourceUID");
			DBPass = configurationParameters.GetSingleValue("DataSourcePWD");

			// Both log switches default to true when the configuration leaves them out.
			joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
			joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);

			// Calling Initialize again releases the previous component instance first.
			if (instanceCOM != null)
			{
				instanceCOM.Dispose();
			}
			instanceCOM = new ProcessCommon.Reflection.COMClassInstance("BrabevioAcct.CCSRAccounting");
		}

		/// <summary>
		/// Runs the BRABEVIOAcct component on the CSR file (CurrentCSR.txt by default), writing the
		/// detail file (Detail.txt by default)
		/// </summary>
		public override int Execute(ParameterItems stepParameters)
		{
			// Starts as failure, so every path that does not end in a true Account result returns
			// failure, exceptions included.
			int exitCode = Globals.Constants.EXITCODE_FAILURE;
			if (instanceCOM == null)
			{
				OnMessage(new JobStepMsgEventArgs("BRABEVIOAcct has not been initialized"));
				return exitCode;
			}

			// For example, with processFolder "C:\proc\" and no InputFileName step parameter, the
			// input becomes "C:\proc\CurrentCSR.txt".
			instanceCOM.SetProperty("InputFileName", FileName(stepParameters, "InputFileName", "CurrentCSR.txt"));
			instanceCOM.SetProperty("OutputFileName", FileName(stepParameters, "OutputFileName", "Detail.txt"));
			instanceCOM.SetProperty("DataSourceName", DBDataSource);
			instanceCOM.SetProperty("DataSourceUID", DBUser);
			instanceCOM.SetProperty("DataSourcePWD", DBPass);

			// The logged values are read back from the component; the password is not logged.
			if (joblogShowStepParameters)
			{
				OnMessage(new JobStepMsgEventArgs("BRABEVIOAcct Arguments are:"));
				foreach (string name in new string[] {"InputFileName", "OutputFileName", "DataSourceName", "DataSourceUID"})
				{
					// Pads the name and colon to 19 characters so the values line up, e.g.
					// "DataSourceUID:" gets five trailing spaces.
					OnMessage(new JobStepMsgEventArgs(String.Format("  {0,-19}'{1}'", name + ":", instanceCOM.GetProperty(name))));
				}
				OnMessage(new JobStepMsgEventArgs(""));
			}

			try
			{
				// A non-boolean or null result makes the cast throw inside the try, so it is
				// reported by the catch block as an error.
				if ((bool)instanceCOM.InvokeMember("Account", null))
					exitCode = Globals.Constants.EXITCODE_SUCCESS;
				else
					OnMessage(new JobStepMsgEventArgs(String.Format("**BRABEVIOAcct was unable to read '{0}'", instanceCOM.GetProperty("InputFileName"))));
			}
			catch (Exception ex)
			{
				OnMessage(new JobStepMsgEventArgs(String.Format("**Error executing BRABEVIOAcct: {0}", ex.Message)));
			}
			return exitCode;
		}

		/// <summary>
		/// The named step parameter, or else the default name; a name with no backslash is taken
		/// under the process folder
		/// </summary>
		private string FileName(ParameterItems stepParameters, string parameterName, string defaultName)
		{
			string filename = stepParameters.Exists(parameterName) ? stepParameters.GetSingleValue(parameterName) : defaultName;
			// Any backslash marks the name as a path, so "sub\a.txt" is kept as given while
			// "a.txt" is placed under the process folder.
			if (filename.IndexOf(@"\") < 0)
			{
				filename = System.IO.Path.Combine(processFolder, filename);
			}
			return filename;
		}

		public override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Makes every Dispose call after the first do nothing.
			if (!disposed)
			{
				if (disposing && instanceCOM != null)
				{
					instanceCOM.Dispose();
				}
				// Clearing the field makes a later Execute report "not been initialized" instead
				// of using a released instance.
				instanceCOM = null;
			}
			disposed = true;
		}
    }
}
