using System;
using System.Collections;
using BRABEVIO.Process.Interfaces;
using BRABEVIO.ProcessCommon.Date;
using BRABEVIO.ProcessCommon.Global;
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

        /// <summary>
        /// Consolidates the files of the server subfolders of the process folder dated in the
        /// step's LogDate range into one file.
        /// </summary>
        public override int Execute(ParameterItems stepParameters)
        {
            DateTime logDateStart;
            DateTime logDateEnd;
            ArrayList excludeFileList = new ArrayList();
            ArrayList excludeFolderList = new ArrayList();
            int retVal = Constants.EXITCODE_FAILURE;

            // Make sure the process folder was configured
            if (processFolder == null)
            {
                OnMessage(new JobStepMsgEventArgs("The ProcessFolder value was not specified."));
                return Constants.EXITCODE_FAILURE;
            }

            // A yyyyMMdd LogDate gives one day, a keyword its whole range.
            try
            {
                BRABEVIODate.ParseDate(stepParameters.StdParamLogDate, out logDateStart, out logDateEnd);
            }
            catch
            {
                OnMessage(new JobStepMsgEventArgs("The value '" + stepParameters.StdParamLogDate + "' for LogDate parameter is invalid."));
                return Constants.EXITCODE_FAILURE;
            }

            bool retainFileDate = stepParameters.GetSingleValueBoolean("RetainFileDate", false);
            bool allowMissingFiles = stepParameters.GetSingleValueBoolean("AllowMissingFiles", false);
            bool allowEmptyFiles = stepParameters.GetSingleValueBoolean("AllowEmptyFiles", false);

            // ExcludeFile and ExcludeFolder may each be given in several parameter sets.
            foreach (ParameterItem item in stepParameters.GetMatching("ExcludeFile"))
                excludeFileList.Add(item["ExcludeFile"]);
            foreach (ParameterItem item in stepParameters.GetMatching("ExcludeFolder"))
                excludeFolderList.Add(item["ExcludeFolder"]);

            if (joblogShowStepParameters)
            {
                OnMessage(new JobStepMsgEventArgs("Scan arguments:"));
                OnMessage(new JobStepMsgEventArgs("  Folder:              " + processFolder));
                OnMessage(new JobStepMsgEventArgs("  Log Dates:           " + BRABEVIODate.ConvertDateToYYYYMMDD(logDateStart) + " - " + BRABEVIODate.ConvertDateToYYYYMMDD(logDateEnd)));
                OnMessage(new JobStepMsgEventArgs("  Retain File Date:    " + retainFileDate.ToString()));
                OnMessage(new JobStepMsgEventArgs("  Allow Missing Files: " + allowMissingFiles.ToString()));
                OnMessage(new JobStepMsgEventArgs("  Allow Empty Files:   " + allowEmptyFiles.ToString()));
                foreach (string spec in excludeFileList)
                    OnMessage(new JobStepMsgEventArgs("  Exclude File:        " + spec));
                foreach (string spec in excludeFolderList)
                    OnMessage(new JobStepMsgEventArgs("  Exclude Folder:      " + spec));
                OnMessage(new JobStepMsgEventArgs(""));
            }

            try
            {
                ScanProcessor scanProcessor = new ScanProcessor(processFolder, new ScanProcessor.MessageDelegate(MessageCallback));
                retVal = scanProcessor.Consolidate(logDateStart, logDateEnd, retainFileDate, allowMissingFiles, allowEmptyFiles, excludeFileList, excludeFolderList);
            }
            catch (Exception exc)
            {
                OnMessage(new JobStepMsgEventArgs("Unable to consolidate: " + exc.Message, JobLoggerSupport.MessageType.Error));
                return Constants.EXITCODE_FAILURE;
            }

            // Errors and warnings the processor reported raise its exit code.
            if (errorCount > 0)
                retVal = Constants.EXITCODE_FAILURE;
            else if (warningCount > 0 && retVal == Constants.EXITCODE_SUCCESS)
                retVal = Constants.EXITCODE_WARNING;

            if (joblogShowStepOutput)
                OnMessage(new JobStepMsgEventArgs("Scan ended with " + errorCount + " error(s) and " + warningCount + " warning(s)."));
            return retVal;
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
