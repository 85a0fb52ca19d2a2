/*
 * Waits for a file to appear, as one job step, and fails the step if it doesn't appear in time.
 * Initialize reads the process folder and the two log switches from the configuration. Execute
 * then uses those values: it resolves the file path, parses the timing parameters, optionally logs
 * them, and polls the file system until the file exists or the deadline passes.
 */
using System;
using System.IO;
using System.Threading;
using BRABEVIO.Process.Interfaces;
using BRABEVIO.ProcessCommon.Global;

namespace BRABEVIO.Process.StepRunners
{
    public class StepRunWaitFile : JobStepRunner
    {
        /// <summary>
        /// Must run before Execute, because bare file names are resolved against the folder stored
        /// here.
        /// </summary>
        public override void Initialize(ParameterItems configurationParameters)
        {
            this.processFolder = configurationParameters.GetSingleValue("ProcessFolder");
            // Adding the separator lets a plain concatenation build the path: "D:\In" plus "a.txt"
            // gives "D:\In\a.txt".
            if (this.processFolder != null && !this.processFolder.EndsWith("\\"))
            {
                this.processFolder += "\\";
            }
            this.joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
            this.joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);
        }

        /// <summary>
        /// Waits until the file named by FileName exists, looking every IntervalSeconds (default
        /// 10) for at most TimeoutSeconds (default 3600). A name without a folder is looked for
        /// in the process folder.
        /// </summary>
        public override int Execute(ParameterItems stepParameters)
        {
            string fileName = stepParameters.GetSingleValue("FileName");
            int timeoutSeconds;
            int intervalSeconds;

            if (fileName == null || fileName.Length == 0)
            {
                this.OnMessage(new JobStepMsgEventArgs("The FileName parameter was not specified.", JobLoggerSupport.MessageType.Error));
                return Constants.EXITCODE_FAILURE;
            }
            // Only a name with no slash or backslash at all is prefixed, so "sub\a.txt" is passed
            // to File.Exists unchanged and resolves against the current directory.
            if (fileName.IndexOfAny(new char[] { '\\', '/' }) < 0)
            {
                if (this.processFolder == null)
                {
                    this.OnMessage(new JobStepMsgEventArgs("The ProcessFolder value was not specified.", JobLoggerSupport.MessageType.Error));
                    return Constants.EXITCODE_FAILURE;
                }
                fileName = this.processFolder + fileName;
            }
            // Missing values take the defaults, so this catch is reached for text that int.Parse
            // rejects, such as "ten" or a value beyond the int range.
            try
            {
                timeoutSeconds = int.Parse(stepParameters.GetSingleValue("TimeoutSeconds", "3600"));
                intervalSeconds = int.Parse(stepParameters.GetSingleValue("IntervalSeconds", "10"));
            }
            catch
            {
                this.OnMessage(new JobStepMsgEventArgs("TimeoutSeconds and IntervalSeconds must be whole numbers of seconds.", JobLoggerSupport.MessageType.Error));
                return Constants.EXITCODE_FAILURE;
            }

            if (this.joblogShowStepParameters)
            {
                this.OnMessage(new JobStepMsgEventArgs("WaitFile arguments:"));
                this.OnMessage(new JobStepMsgEventArgs("  File:     " + fileName));
                this.OnMessage(new JobStepMsgEventArgs("  Timeout:  " + timeoutSeconds + " seconds"));
                this.OnMessage(new JobStepMsgEventArgs("  Interval: " + intervalSeconds + " seconds"));
                this.OnMessage(new JobStepMsgEventArgs(""));
            }

            // The existence check runs before the deadline check, so a file that is already there
            // succeeds even with a timeout of 0. With timeout 30 and interval 10, the checks fall
            // at about 0, 10, 20 and 30 seconds, and the last one fails.
            DateTime waitEnd = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!File.Exists(fileName))
            {
                if (DateTime.Now >= waitEnd)
                {
                    this.OnMessage(new JobStepMsgEventArgs("The file '" + fileName + "' did not arrive within " + timeoutSeconds + " seconds.", JobLoggerSupport.MessageType.Error));
                    return Constants.EXITCODE_FAILURE;
                }
                // Blocks the calling thread for the whole interval, given in milliseconds.
                Thread.Sleep(intervalSeconds * 1000);
            }

            if (this.joblogShowStepOutput)
            {
                this.OnMessage(new JobStepMsgEventArgs("The file '" + fileName + "' is there."));
            }
            return Constants.EXITCODE_SUCCESS;
        }

        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the flag; the step holds nothing else to release.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
            }
            this.disposed = true;
        }

        private bool disposed = false;
        private bool joblogShowStepOutput = true;
        private bool joblogShowStepParameters = true;
        /// <summary>
        /// Stays null when ProcessFolder is absent, and Execute then rejects bare file names.
        /// </summary>
        private string processFolder = null;
    }
}
