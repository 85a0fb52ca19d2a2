using System;

namespace BRABEVIO.Process.StepRunners
{
    using System.Diagnostics;
    using Interfaces;
    using BRABEVIO;
    using Globals = BRABEVIO.ProcessCommon.Global;

    public class StepRunComBRABEVIOBill : JobStepRunner
    {
        private string DBDataSource = "";
        private string DBUser = "";
        private string DBPass = "";
        private bool disposed = false;
        private bool joblogShowStepOutput = true;
        private bool joblogShowStepParameters = true;
        private string processFolder = null;
        private ProcessCommon.Reflection.COMClassInstance instanceCOM = null;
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

            // Calling Initialize again releases the previous component instance first.
            if (instanceCOM != null)
            {
                instanceCOM.Dispose();
            }
            instanceCOM = new ProcessCommon.Reflection.COMClassInstance("BrabevioBill.CDetailBilling");
        }

        /// <summary>
        /// Runs the BRABEVIOBill component on the detail file (Detail.txt by default), writing the
        /// summary, bill detail and ident files (BillSummary.txt, BillDetail.txt, Ident.txt by default)
        /// </summary>
        public override int Execute(ParameterItems stepParameters)
        {
            int exitCode = Globals.Constants.EXITCODE_FAILURE;
            if (instanceCOM == null)
            {
                OnMessage(new JobStepMsgEventArgs("BRABEVIOBill has not been initialized"));
                return exitCode;
            }

            instanceCOM.SetProperty("InputFileName", FileName(stepParameters, "InputFileName", "Detail.txt"));
            instanceCOM.SetProperty("SummaryFileName", FileName(stepParameters, "SummaryFileName", "BillSummary.txt"));
            instanceCOM.SetProperty("DetailFileName", FileName(stepParameters, "DetailFileName", "BillDetail.txt"));
            instanceCOM.SetProperty("IdentFileName", FileName(stepParameters, "IdentFileName", "Ident.txt"));
            instanceCOM.SetProperty("DataSourceName", DBDataSource);
            instanceCOM.SetProperty("DataSourceUID", DBUser);
            instanceCOM.SetProperty("DataSourcePWD", DBPass);

            // The logged values are read back from the component; the password is not logged.
            if (joblogShowStepParameters)
            {
                OnMessage(new JobStepMsgEventArgs("BRABEVIOBill Arguments are:"));
                foreach (string name in new string[] {"InputFileName", "SummaryFileName", "DetailFileName", "IdentFileName", "DataSourceName", "DataSourceUID"})
                {
                    OnMessage(new JobStepMsgEventArgs(String.Format("  {0,-19}'{1}'", name + ":", instanceCOM.GetProperty(name))));
                }
                OnMessage(new JobStepMsgEventArgs(""));
            }

            try
            {
                if ((bool)instanceCOM.InvokeMember("Bill", null))
                    exitCode = Globals.Constants.EXITCODE_SUCCESS;
                else
                    OnMessage(new JobStepMsgEventArgs(String.Format("**BRABEVIOBill was unable to read '{0}'", instanceCOM.GetProperty("InputFileName"))));
            }
            catch (Exception ex)
            {
                OnMessage(new JobStepMsgEventArgs(String.Format("**Error executing BRABEVIOBill: {0}", ex.Message)));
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
            if (filename.IndexOf(@"\") < 0)
            {
                filename = System.IO.Path.Combine(processFolder, filename);
            }
            return filename;
        }
        public override void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to finalize this object once it has been disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the component instance; calling Dispose again does nothing more.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && instanceCOM != null)
                {
                    instanceCOM.Dispose();
                }
                instanceCOM = null;
            }
            disposed = true;
        }

    }
}
