using System;

using BRABEVIO.Process.Interfaces;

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

        public StepRunComBRABEVIOAcct()
        { }

        public override void Initialize(ParameterItems configurationParameters)
		{
			processFolder = configurationParameters.GetSingleValue("processFolder");
			// Guarantees a trailing backslash so file names can be appended directly; "C:\work"
			// becomes "C:\work\", while "C:\work\" is left unchanged.
			if (!processFolder.EndsWith("\\"))
			{
				processFolder += "\\";
			}

			DBDataSource = configurationParameters.GetSingleValue("DataSourceName");
			DBUser = configurationParameters.GetSingleValue("DataSourceUID");
			DBPass = configurationParameters.GetSingleValue("DataSourcePWD");

			// Both job log switches fall back to true when the setting is absent.
			joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
			joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);
		}

		public override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
			}
			// Repeated Dispose calls just set the flag again.
			disposed = true;
		}
    }
}
