using System.Reflection;
using BRABEVIO.Process.Interfaces;

namespace BRABEVIO.Process.JobRunner {
	/// <summary>
	/// Detailed state required to rerun a job step (when package given is dll)
	/// </summary>
	internal class RunStepStateEntry {
		public string ProgramType = "";
		public string ProgramName = null;
		/// <summary>
		/// The runner instance and its loaded assembly are kept so that a rerun of the step can
		/// reuse them rather than load the package again.
		/// </summary>
		public JobStepRunner StepRunnerInstance = null;
		public Assembly AssemblyInstance = null;
		public string AssemblyName = "";

		public RunStepStateEntry() {}
	}
}
