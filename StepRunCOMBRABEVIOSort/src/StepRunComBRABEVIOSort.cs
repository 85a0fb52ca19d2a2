/*
 * Runs a file sort step by driving a COM object, created through a reflection wrapper from the
 * class name "BrabevioSort.CTextFileSort". Initialize must run before Execute: it stores the
 * process folder, creates the COM instance and reads the two logging flags. Execute works out the
 * input and output paths, sets them as COM properties, optionally logs them, then invokes Sort and
 * turns its boolean result into an exit code. Dispose releases the COM instance.
 */
using System;

using Interfaces = BRABEVIO.Process.Interfaces;
using Globals = BRABEVIO.ProcessCommon.Global;

namespace BRABEVIO.Process.StepRunners
{
    /// <summary>
    /// Class used to perform sorting operations
    /// </summary>
    public class StepRunComBRABEVIOSort : Interfaces.JobStepRunner
    {
        #region Member Variables
        /// <summary>
        /// Guards Dispose so the COM instance is released at most once.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Stays null until Initialize runs; Execute checks it and fails early while it is null.
        /// </summary>
        private ProcessCommon.Reflection.COMClassInstance instanceCOM = null;
        private bool joblogShowStepOutput = true;
        private bool joblogShowStepParameters = true;
        private string processFolder = null;
        #endregion

        #region Overridden Methods

        /// <summary>
        /// Method used to initialize the runner
        /// </summary>
        /// <param name="configurationParameters">Runner configuration parameters</param>
        public override void Initialize(Interfaces.ParameterItems configurationParameters)
        {
            processFolder = configurationParameters.GetSingleValue("processFolder");
            // Adds a trailing separator, so "C:\Proc" becomes "C:\Proc\".
            if (!processFolder.EndsWith(@"\")) processFolder += @"\";

            // Calling Initialize again releases the previous COM instance before a new one is
            // created.
            if (instanceCOM != null)
            {
                instanceCOM.Dispose();
                instanceCOM = null;
            }

            instanceCOM = new ProcessCommon.Reflection.COMClassInstance("BrabevioSort.CTextFileSort");

            joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);

            joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);
        }

        /// <summary>
        /// Method used to execute the BRABEVIO Sort component class' method
        /// </summary>
        /// <param name="stepParameters">Step parameters</param>
        /// <returns>Exit code</returns>
        public override int Execute(Interfaces.ParameterItems stepParameters)
        {
            string filename = null;
            // Starts as failure; only a true result from Sort changes it.
            int exitCode = Globals.Constants.EXITCODE_FAILURE;

            if (instanceCOM == null)
            {
                OnMessage(new Process.Interfaces.JobStepMsgEventArgs("BRABEVIOSort has not been initialized"));
                return Globals.Constants.EXITCODE_FAILURE;
            }

            // The default input is Detail.txt under processFolder, and it is not checked for
            // existence.
            if (!stepParameters.Exists("InputFileName"))
            {
                filename = System.IO.Path.Combine(processFolder, "Detail.txt");
            }
            else
            {
                filename = stepParameters.GetSingleValue("InputFileName");
                // The name is first tried as given, either absolute or relative to the current
                // directory, then under processFolder. For example, a missing "a.txt" becomes
                // processFolder\a.txt. If that is missing too, the exception escapes Execute
                // instead of becoming an exit code.
                if (!System.IO.File.Exists(filename))
                {
                    filename = System.IO.Path.Combine(processFolder, filename);
                    if (!System.IO.File.Exists(filename))
                    {
                        throw new System.IO.FileNotFoundException(String.Format("Unable to locate input file '{0}'", filename));
                    }
                }
            }
            instanceCOM.SetProperty("InputFileName", filename);

            // The output path comes from the same InputFileName parameter but is resolved
            // differently. There is no existence check: a name without a backslash is joined to
            // processFolder, and any other name is used unchanged.
            if (!stepParameters.Exists("InputFileName"))
            {
                filename = System.IO.Path.Combine(processFolder, "Detail.txt");
            }
            else
            {
                filename = stepParameters.GetSingleValue("InputFileName");
                if (filename.IndexOf(@"\") < 0)
                {
                    filename = System.IO.Path.Combine(processFolder, filename);
                }
            }
            instanceCOM.SetProperty("OutputFileName", filename);

            //Log out arguments
            if (joblogShowStepParameters)
            {
                OnMessage(new Process.Interfaces.JobStepMsgEventArgs("BRABEVIOSort Arguments are:"));
                // Logs the values read back from the COM object, not the local variable.
                OnMessage(new Process.Interfaces.JobStepMsgEventArgs(String.Format("  InputFileName:     '{0}'", instanceCOM.GetProperty("InputFileName"))));
                OnMessage(new Process.Interfaces.JobStepMsgEventArgs(String.Format("  OutputFileName:    '{0}'", instanceCOM.GetProperty("OutputFileName"))));
                OnMessage(new Process.Interfaces.JobStepMsgEventArgs(String.Format("")));
            }
            //Call method
            try
            {
                // A result that is not a bool throws an InvalidCastException here, which the catch
                // below handles.
                if ((bool)instanceCOM.InvokeMember("Sort", null)) exitCode = Globals.Constants.EXITCODE_SUCCESS;
            }
            catch (Exception ex)
            {
                // Only the message is logged, and exitCode stays at failure.
                OnMessage(new Process.Interfaces.JobStepMsgEventArgs(String.Format("**Error executing BRABEVIOSort: {0}", ex.Message)));
            }

            return exitCode;
        }

        /// <summary>
        /// Method used to release resources
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, the COM instance is left alone but the runner is still marked as
        /// disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (instanceCOM != null)
                    {
                        instanceCOM.Dispose();
                    }

                    instanceCOM = null;
                }
            }
            disposed = true;
        }
        #endregion
    }
}
