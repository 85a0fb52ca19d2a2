/*
 * Trace listener that writes every piece of trace output to the console, indented and prefixed
 * with the current time.
 */
using System;
using System.Diagnostics;


namespace BRABEVIO.ProcessCommon.Trace
{
    /// <summary> 
    /// Writes processing to Console. 
    /// </summary>
	public class DateStampTraceListener : TraceListener
	{
		public override void Write(string info)
		{
			Console.WriteLine("".PadLeft(IndentLevel * 2, ' ') 
				+ DateTime.Now + " " + info);
		}


		public override void WriteLine(string info)
		{
			Write(info + "\n");
		}
	}
}
