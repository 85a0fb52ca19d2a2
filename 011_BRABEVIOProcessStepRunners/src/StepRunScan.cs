using System;
using BRABEVIO.Process.Interfaces;
using BRABEVIO.ProcessCommon.Trace;

namespace BRABEVIO.Process.StepRunners
{
    /// <summary>
    /// Summary description for StepRunScan.
    /// </summary>
    public class StepRunScan : JobStepRunner
    {
        private void MessageCallback(BRABEVIO.Process.Interfaces.JobLoggerSupport.MessageType messageType, string message)
        {

            // Every message is passed on, indented by two spaces, but only ERROR and WARNING
            // messages are counted.
            OnMessage(new JobStepMsgEventArgs("  " + message,
                messageType));
            if (messageType == BRABEVIO.Process.Interfaces.JobLoggerSupport.MessageType.ERROR)
                errorCount++;
            if (messageType == BRABEVIO.Process.Interfaces.JobLoggerSupport.MessageType.WARNING)
                warningCount++;
        }

        public override void Initialize(ParameterItems configurationParameters)
        {
            BRABEVIOTrace.SectionStart("StepRunScan Initialize");
            // Counts start from zero on each Initialize, so a reused runner does not carry over
            // totals.
            warningCount = 0;
            errorCount = 0;

            // Get all the Processes folder. Here we will find all the procesess we will need to monitor, and we will have the 
            // folder for these processes, too
            processFolder = configurationParameters.GetSingleValue("ProcessFolder");
            // A missing ProcessFolder stays null; otherwise a trailing backslash is added so names
            // can be appended directly, e.g. "Procs" becomes "Procs\".
            if (processFolder != null)
                if (!processFolder.EndsWith("\\"))
                    processFolder += "\\";
            BRABEVIOTrace.WriteEntry("ProcessFolder={0}", processFolder);

            //
            // Setup the Parameter for jobLog Messages
            joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
            BRABEVIOTrace.WriteEntry("joblogShowStepOutput={0}", joblogShowStepOutput);
            joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);
            BRABEVIOTrace.WriteEntry("joblogShowStepParameters={0}", joblogShowStepParameters);
            BRABEVIOTrace.SectionEnd("StepRunScan Initialize");

        }



        private bool disposed = false;

        private bool joblogShowStepOutput = true;
        private bool joblogShowStepParameters = true;
        private string processFolder = null;
        /// <summary>
        /// Keep track of the number of errors and warnings so the Step knows whether a step failed or not.
        /// </summary>

        private int warningCount = 0;
        private int errorCount = 0;

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {

            }
            // The trace and the flag are written on every call, including repeated ones.
            BRABEVIOTrace.WriteEntry("StepRunScanStep disposed");
            disposed = true;
        }
    }
}
