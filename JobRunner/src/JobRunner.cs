/*
 * Starts the program by loading the ObreMexMain assembly by name through reflection and creating
 * an instance of BRABEVIO.Process.JobRunner.JobRunnerMain. It then calls that type's Main with the
 * command-line arguments and returns its int result as the process exit code. Each step reached is
 * appended to a StringBuilder, so that on any exception the error output shows how far loading
 * got, along with the probing paths and any inner exception.
 */
using System;

namespace BRABEVIO.Process.JobRunner
{
    class JobRunner
    {
        [STAThread]
        public static int Main(string[] args)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // These paths must be added before Assembly.Load so the loader also probes JobLibrary
            // and JobLibrary\Global under the base directory.
            System.AppDomain.CurrentDomain.AppendPrivatePath("JobLibrary");
            System.AppDomain.CurrentDomain.AppendPrivatePath(@"JobLibrary\Global");
            try
            {
                sb.Append("Loading assembly \n");
                // loads ObreMexMain.dll into memory,
                System.Reflection.Assembly asm = System.Reflection.Assembly.Load("ObreMexMain");
                sb.Append("Assembly loaded.\n");
                sb.Append("Getting type ...\n");
                // gets a reference to the type Job Runner Main
                Type type = asm.GetType("BRABEVIO.Process.JobRunner.JobRunnerMain"); 
                if (type != null)
                {
                    sb.Append("Type retrieved.\n");
                }
                else
                {
                    sb.Append("Type retrieve failed.\n");
                }

                // Create a new instance of the type above.
                sb.Append("Creating instance...\n");
                // A null type makes CreateInstance throw, and the catch below handles it; the step
                // log then ends at "Type retrieve failed."
                object obj = Activator.CreateInstance(type);
                if (obj != null)
                {
                    sb.Append("Instance created.\n");
                }
                else
                {
                    sb.Append("Instance creation failed ...\n");
                }

                // Call the "Main" method, with one argument, on the object we created.
                System.Reflection.MethodInfo methodInfo = type.GetMethod("Main");
                // The string array is wrapped so Invoke passes it as Main's single parameter
                // instead of spreading its elements as separate arguments.
                object[] argsArray = new object[] { args };

                sb.Append("Invoking Main...\n");
                // Invoke wraps exceptions thrown inside the target Main in a
                // TargetInvocationException, which is why the handler prints the inner exception.
                return (int)methodInfo.Invoke(obj, argsArray);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Unable to load ObreMexMain.dll: {0}", e.Message);
                Console.Error.WriteLine();
                Console.Error.WriteLine("Base directory is '{0}'", AppDomain.CurrentDomain.BaseDirectory);
                Console.Error.WriteLine("Relative search path is '{0}'", AppDomain.CurrentDomain.RelativeSearchPath);
                Console.Error.WriteLine();
                Console.Error.WriteLine("\nSteps completed:\n{0}", sb.ToString());
                Console.Error.WriteLine();
                if (e.InnerException != null)
                {
                    Console.Error.WriteLine("Additional trace information:");
                    Console.Error.WriteLine(e.InnerException.Message);
                    Console.Error.WriteLine(e.InnerException.StackTrace);
                }
                // Any failure in loading, instantiating or invoking ends the process with exit
                // code 16.
                return 16;
            }
        }
    }
}
