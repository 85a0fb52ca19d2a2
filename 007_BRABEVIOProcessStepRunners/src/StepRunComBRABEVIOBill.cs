using System;

namespace BRABEVIO.Process.StepRunners
{
    using System.Diagnostics;
    using Interfaces;
    using BRABEVIO;

    public class StepRunComBRABEVIOBill : JobStepRunner
    {
        private string DBDataSource = "";
        private string DBUser = "";
        private string DBPass = "";
        private bool disposed = false;
        private bool joblogShowStepOutput = true;
        private bool joblogShowStepParameters = true;
        private string processFolder = null;
        public override void Initialize(ParameterItems configurationParameters)
        {

            processFolder = configurationParameters.GetSingleValue("processFolder");

            // Here we make sure the process folder path ends with a "\"
            // to make it possible to use the command [process folder + subfolder] and the result always be correct
            // Ex. process folder + "logs" gives us the ".../Process/logs" while process folder + "\logs" gives us ".../Process\logs" which is wrong
            if (processFolder.EndsWith("\\") == false)  // If it does not end with a "\"
            {
                processFolder = processFolder + "\\";  // Then we add a "\" at the end of the "process folder" path
            }

            DBDataSource = configurationParameters.GetSingleValue("DataSourceName");
            DBUser = configurationParameters.GetSingleValue("DataSourceUID");
            DBPass = configurationParameters.GetSingleValue("DataSourcePWD");
            // When either flag is absent from the configuration it defaults to true, so the job
            // log shows the step's output and parameters unless switched off.
            joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
            joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);
        }
        public override void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to finalize this object once it has been disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds no resources of its own; it only sets the disposed flag, so calling Dispose again
        /// does nothing more.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
            }
            disposed = true;
        }

    }
}
