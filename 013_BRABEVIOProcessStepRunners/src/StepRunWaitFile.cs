using System;
using BRABEVIO.Process.Interfaces;

namespace BRABEVIO.Process.StepRunners
{
    public class StepRunWaitFile : JobStepRunner
    {
        public override void Initialize(ParameterItems configurationParameters)
        {
            this.processFolder = configurationParameters.GetSingleValue("ProcessFolder");
            // A missing ProcessFolder stays null; otherwise a trailing backslash is ensured so a
            // name can be appended directly, e.g. "C:\work" becomes "C:\work\".
            if (this.processFolder != null && !this.processFolder.EndsWith("\\"))
            {
                this.processFolder += "\\";
            }
            // The fallback of true passed here matches the field initializers.
            this.joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
            this.joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);
        }

        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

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
        private string processFolder = null;
    }
}
