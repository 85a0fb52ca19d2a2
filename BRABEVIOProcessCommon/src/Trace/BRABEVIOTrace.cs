namespace BRABEVIO.ProcessCommon.Trace
{
    using System;
    using System.Diagnostics;
    using System.Collections.Specialized;
    using BRABEVIO.ProcessCommon.IO;
    using BRABEVIO.ProcessCommon;
    
  /// <summary>
  /// Summary description for BRABEVIOTrace.
  /// </summary>
  public sealed class BRABEVIOTrace
  {
        #region static members
        /// <summary>
        /// The switch starts at the level read from any configured "BRABEVIOTrace" switch, and the
        /// static constructor below overrides it only when CIMSTRACE is set.
        /// </summary>
        private static TraceSwitch m_traceSwitch;

        // keep track of indentation level
        private static int m_indentLevel;

        // make constructor private (no instance of this class)
        private BRABEVIOTrace() {}

        static BRABEVIOTrace()
        {
                m_traceSwitch = new TraceSwitch("BRABEVIOTrace", "BRABEVIOTrace");

                m_indentLevel = 0;
                string brabevioTrace=System.Environment.GetEnvironmentVariable("CIMSTRACE");
                // User tracing is activated by setting the CIMSTRACE 
                // environment variable.  Values are off, information, warning, error, all.
                // Trace output is saved to 
                //        {BRABEVIOProcess installation location}\LogFiles\BRABEVIOTrace-YYYYMMDD_HHMMSS.txt
                if ((brabevioTrace != null) && (brabevioTrace.Length > 0))
                {
                    // Any non-empty CIMSTRACE value turns tracing on. The switch then narrows it,
                    // and an unrecognised value falls back to Error rather than Info.
                    m_traceSwitch.Level = TraceLevel.Info;
                    switch(brabevioTrace.ToLower())
                    {
                        case "off":
                            m_traceSwitch.Level = TraceLevel.Off;
                            break;
                        case "information":
                        case "info":
                            m_traceSwitch.Level = TraceLevel.Info;
                            break;
                        case "warn":
                        case "warning":
                            m_traceSwitch.Level = TraceLevel.Warning;
                            break;
                        case "error":
                            m_traceSwitch.Level = TraceLevel.Error;
                            break;
                        case "on":
                        case "all":
                            m_traceSwitch.Level = TraceLevel.Verbose;
                            break;
                        default:
                            m_traceSwitch.Level = TraceLevel.Error;
                            break;
                    }
                    
                    // if user has requested trace and only the default listener exists
                    // create trace file
                    if ((m_traceSwitch.Level != TraceLevel.Off) && 
                        (Trace.Listeners.Count <= 1))
                    {
                        // add a file-based trace listener for detailed logging
                        string sDate = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
                        // The file name carries the start time to the second, so each process run
                        // gets its own log file, e.g. BRABEVIOTrace-20240105_134502.txt.
                        TextWriterTraceListener txtTrace = new TextWriterTraceListener(System.IO.Path.Combine(BRABEVIOInfo.Admin.InstallLocation,@"LogFiles\BRABEVIOTrace-"+sDate+".txt"));

                        // The listener is added only when at most the default listener exists, so
                        // a listener configured elsewhere suppresses the file log.
                        Trace.Listeners.Add(txtTrace);
                    }
                }
        }

        /// <summary>
        /// Error and Warning are padded to the width of "Information" so the message text lines up
        /// in the log. Verbose and Off are also printed as Information.
        /// </summary>
        private static string TraceLevelDescription(TraceLevel level)
        {
                switch(level)
                {
                        case TraceLevel.Error:
                                return "Error      ";
                        case TraceLevel.Info:
                                return "Information";
                        case TraceLevel.Warning:
                                return "Warning    ";
                        default:
                                return "Information";
                }
        }
        #endregion

        #region static methods and properties
        public static bool TraceEnabled
        {
                get
                {
                        // Any level other than Off counts as enabled, including Error-only.
                        return (m_traceSwitch.Level == TraceLevel.Off) ? false : true;
                }
        }
    
        public static void SectionEnd(string sectionName)
        {
                // This must pair with SectionStart. An extra SectionEnd drives the level negative,
                // and no indentation is then written until the level climbs back above zero.
                m_indentLevel--;
                WriteEntry(TraceLevel.Info, sectionName + " - End", null);
        }
        
        public static void SectionStart(string sectionName)
        {
            SectionStart(sectionName, null);
        }

        /// <summary> Used to start processing for a set of instructions.  
        /// For instance, SectionStart("Load Initialization File") would
        /// log something like:
        /// 
        /// 2004-09-30 09:18:30.875: Information Load Initialization File - Start
        /// 
        /// ...then all actions taken would be logged.</summary>
        /// <param name="sectionName"> Name of the set of instructions.</param>
        /// <param name="attributeList"> Currently not used.</param>
        public static void SectionStart(string sectionName, NameValueCollection attributeList)
        {
                WriteEntry(TraceLevel.Info, sectionName + " - Start", null);
                // The level is raised after the Start line is written, so the Start line stays at
                // the outer indent and the section's entries are indented two spaces deeper.
                m_indentLevel++;
        }
        
        /// <summary> Writes text as information</summary>
        /// <param name="format">Text to log</param>
        public static void WriteEntry(string format)
        {
            if (m_traceSwitch.Level != TraceLevel.Off)
            {
                WriteEntry(TraceLevel.Info, format, null);
            }
        }

        /// <summary> Writes text as information</summary>
        /// <param name="format">Text to log, including formatting placeholders</param>        
        /// <param name="arg">String parameter to replace in format string</param>        
        public static void WriteEntry(string format, params object[] arg)
        {
            if (m_traceSwitch.Level != TraceLevel.Off)
            {
                WriteEntry(TraceLevel.Info, format, arg);
            }
        }

      /// <summary> Writes text to the log</summary>        
        /// <param name="traceLevel">Used in trace output: Error, Warning, Information</param>        
        /// <param name="format">Text to log, including formatting placeholders</param>                
        /// <param name="args">String parameter to replace in format string</param> 
        public static void WriteEntry(TraceLevel traceLevel, 
            string format, params object[] args)
        {
                // Only Off suppresses output. The switch level is never compared with traceLevel,
                // so an Info entry is still written when the switch is set to Error.
                if (m_traceSwitch.Level == TraceLevel.Off) { return; }

                Trace.Write(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ": ");
                Trace.Write(TraceLevelDescription(traceLevel) + " ");
                // Each level of nesting adds two spaces, e.g. level 3 gives six spaces.
                if (m_indentLevel > 0) { Trace.Write("".PadLeft(m_indentLevel * 2, ' ')); }

                // Only format the arguments if there were arguments passed.
                if (args == null)
                {
                    // With no arguments the text is written as is, so braces in it need no
                    // escaping.
                    Trace.WriteLine(format);
                    Trace.Flush();
                }
                else
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // AppendFormat throws FormatException when the placeholders in format do not
                    // match args.
                    sb.AppendFormat(format, args);
                    Trace.WriteLine(sb.ToString());
                    Trace.Flush();
                }
        }
       #endregion
        
    }
}
