/*
 * Runs one job step by creating a COM object from a configured program name and calling a named
 * method on it. Initialize must run first: it builds the object held in instanceCOM and reads two
 * logging flags, and each later Execute call reuses that same object. Execute sorts the step
 * arguments. A value starting with "Property:" sets the object property named by the argument key.
 * Any other value becomes a method parameter, with a "Parameter:" prefix removed. Dispose releases
 * the COM wrapper once.
 */
using System;
using System.Collections;

using BRABEVIO.Process.Interfaces;
using BRABEVIO.ProcessCommon;
using Global = BRABEVIO.ProcessCommon.Global;

namespace BRABEVIO.Process.StepRunners
{
    /// <summary>
    /// Creates a COM object and invokes a method on it as a job step.
    /// Step arguments prefixed with "Property:" set properties on the object;
    /// all other arguments are passed as method parameters.
    /// </summary>
    public class StepRunCOM:JobStepRunner
    {
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool disposed=false;
        /// <summary>
        /// Shared by Initialize, Execute and Dispose. It is null before Initialize and after
        /// Dispose, and Execute checks for that null.
        /// </summary>
        private ProcessCommon.Reflection.COMClassInstance instanceCOM = null;

        /// <summary>
        /// Both flags default to true and are replaced from configuration in Initialize.
        /// </summary>
        private bool joblogShowStepOutput = true;
        private bool joblogShowStepParameters = true;

        /// <summary>
        /// One time call to setup the runner
        /// </summary>
        /// <param name="configurationParameters"></param>
        public override void Initialize(ParameterItems configurationParameters)
        {
            string progName = configurationParameters.GetSingleValue("ProgramName");
            if (progName == null)
                throw new System.Exception("The COM object name was not specified.");

            // Calling Initialize again disposes the earlier wrapper before creating a new one.
            if (instanceCOM != null)
            {
                instanceCOM.Dispose();
                instanceCOM = null;
            }
            instanceCOM = new ProcessCommon.Reflection.COMClassInstance(progName);

            joblogShowStepOutput = configurationParameters.GetSingleValueBoolean("joblogShowStepOutput", true);
            joblogShowStepParameters = configurationParameters.GetSingleValueBoolean("joblogShowStepParameters", true);
        }

        /// <summary>
        /// Execute a step in the step adapter, given an item from a 
        /// parameter items list.
        /// </summary>
        /// <param name="stepParameters"></param>
        /// <returns>Returns the exit code of the step</returns>
        public override int Execute(ParameterItems stepParameters)
        {
            // Stays at failure unless the invocation below completes without throwing.
            int result = Global.Constants.EXITCODE_FAILURE;            
            if (instanceCOM == null)
            {
                this.OnMessage(new JobStepMsgEventArgs("The COM object has not been initialized"));
                return Global.Constants.EXITCODE_FAILURE;
            }

            string method = stepParameters.GetSingleValue("Method");
            if (method == null)
            {
                this.OnMessage(new JobStepMsgEventArgs("The method was not specified."));
                return Global.Constants.EXITCODE_FAILURE;
            }

            if (this.joblogShowStepParameters)
            {
                this.OnMessage(new JobStepMsgEventArgs("  Method: '" + method + "'"));
            }

            // NOTE: Properties are defined by an argument that is prefixed with "Property:"
            ArrayList parameters = new ArrayList();
            foreach (System.Collections.IDictionary itemDict in stepParameters)
            {
                foreach (DictionaryEntry itemKV in itemDict)
                {
                    // The key is lowercased only for matching the reserved names. SetProperty
                    // later gets the key in its original case.
                    string key = itemKV.Key.ToString().ToLower();
                    string value = itemKV.Value.ToString();    
                    // These reserved step arguments are skipped entirely and never reach the COM
                    // object.
                    if (key != "method" &&
                        key != "retentionflag" &&
                        key != "outputfolder" &&
                        key.ToLower() != "logdate")
                    {
                        // The prefix match ignores case, and the value must be longer than the
                        // prefix. A bare "Property:" fails this test and falls through as a
                        // parameter. It also fails the parameter-prefix test, so it is passed on
                        // with its text unchanged.
                        if (value.Length > "property:".Length && 
                            value.Substring(0, "property:".Length).ToLower() == "property:")
                        {
                            // For example, key "Visible" with value "property:true" calls
                            // SetProperty("Visible", "true").
                            value = value.Substring("property:".Length, value.Length - "property:".Length);
                            if (this.joblogShowStepParameters)
                            {
                                this.OnMessage(new JobStepMsgEventArgs("  Property: '" + key + "'='" + value + "'"));
                            }
                            instanceCOM.SetProperty(itemKV.Key.ToString(), value);
                        }
                        else
                        {
                            // Check for parameter prefix.
                            if (value.Length > "parameter:".Length && 
                                value.Substring(0, "parameter:".Length).ToLower() == "parameter:")
                            {
                                value = value.Substring("parameter:".Length, value.Length - "parameter:".Length);
                            }
                            if (this.joblogShowStepParameters)
                            {
                                this.OnMessage(new JobStepMsgEventArgs("  Parameter: '" + key + "'='" + value + "'"));
                            }
                            // Parameters are passed as strings, in the order the dictionaries and
                            // their entries are enumerated.
                            parameters.Add(value);
                        }
                    }
                }
            }

            try
            {
                // Stays null when there are no parameters, so the method is invoked with no
                // argument array.
                object[] invokeParams = null;
                if (parameters.Count > 0)
                {
                    invokeParams = new object[parameters.Count];
                    parameters.CopyTo(invokeParams, 0);
                }
                // The return value is cast to string. A non-string return throws
                // InvalidCastException, which the catch below reports as a failure.
                string results = (string)instanceCOM.InvokeMember(method, invokeParams);
                if (this.joblogShowStepOutput)
                {
                    this.OnMessage(new JobStepMsgEventArgs("Return value is '" + results + "'"));
                }
                result = Global.Constants.EXITCODE_SUCCESS;
            }
            catch (System.Exception ex)
            {
                // Any exception from the invocation or the cast is logged and turns into a failure
                // exit code.
                this.OnMessage(new JobStepMsgEventArgs("**Error executing method: " + ex.Message));
                return Global.Constants.EXITCODE_FAILURE;
            }
            return result;
        }   
   
        /// <summary>
        /// Release resources held by the object
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            // Stops the garbage collector from also finalizing an object that has already been
            // cleaned up.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only visable to the class instance. 
            // Dispose of the managed objects when the disposing flag is true. 
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (instanceCOM != null)
                    {
                        instanceCOM.Dispose();
                    }
                    // Set to null so that a later Execute reports the object as not initialized.
                    instanceCOM = null;
                }
            }
            // Marks the object as disposed whether or not managed cleanup ran.
            disposed = true;
        }
    }
}
