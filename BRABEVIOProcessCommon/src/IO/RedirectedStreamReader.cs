using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BRABEVIO.ProcessCommon.Trace;


namespace BRABEVIO.ProcessCommon.IO
{
    /// <summary>
    /// This class encapsulates a System.Diagnostics.Process stream reference, 
    /// controlling how it's output is read in a separate thread.
    /// </summary>
    /// <example>
    ///<code>
    /// 
    /// using System.Diagnostics;
    /// 
    /// public class RunProcess {
    ///   static void Main(string[] args) {
    ///     // Create a new process
    ///     Process p = new Process();
    ///     // Set its properties
    ///     p.StartInfo.UseShellExecute = false;
    ///     p.StartInfo.RedirectStandardError = true;
    ///     p.StartInfo.RedirectStandardInput = true;
    ///     p.StartInfo.RedirectStandardOutput = true;
    ///     // Start it going
    ///     p.Start();
    ///     // Now we need a redirected stream reader to wait for it!
    ///     RedirectedStreamReader rsr = new RedirectedStreamReader(p, p.StandardError);
    ///     // We can close the output stream before or after waiting on the 
    ///     // redirected stream reader to write its output stream
    ///     p.StandardInput.Close();
    ///     // Use the redirected stream reader to give the process time to run on its own
    ///     rsr.WaitForExit();
    ///     // Close the error stream reader to clean up
    ///     rsr.Dispose();
    ///     // Close the output stream reader (can you guess what this does?)
    ///     rsr = new RedirectedStreamReader(p, p.StandardOutput);
    ///     // And we can close the error stream before or after waiting...
    ///     p.StandardError.Close();
    ///     // Use the redirected stream reader to give the process time to run on its own
    ///     rsr.WaitForExit();
    ///     // Close the output stream reader to clean up
    ///     rsr.Dispose();
    ///     // Output to console for debugging...
    ///     Console.WriteLine("Error: '{0}'", p.StandardError);
    ///     Console.WriteLine("Results: '{0}'", p.StandardOutput);
    ///     // Can exit nice-n-neat now
    ///   }
    /// }
    /// 
    ///</code>
    /// 
    /// The above-contrived example runs a new process with both input stream and error stream 
    /// redirection.  Then, we control how a process input stream and error output streams are written.
    /// When we create a redirected stream reader with the process p and p.StandardError we effectively create a mechanism
    /// to write the process's error stream.  When we call WaitForExit() on the redirected stream reader, the 
    /// error stream is written in a separate thread, where we block this thread until the process exits.  
    /// This ensures that the error stream data is written deterministically.  When the process has exited, 
    /// we dispose (clean-up) the reader and can create a new one.  This time, we don't want the blocking behavior, 
    /// so we close the process error stream, then re-create a redirected stream reader to encapsulate the process output stream.  
    /// Next, we use the same mechanism to wait for it to exit.  When it does, we clean-up and can grab the results...  
    /// It's a fairly brute force mechanism, but it works and doesn't get into all sorts of race conditions...  
    /// </example>
    public sealed class RedirectedStreamReader :
        IDisposable
    {

        #region Class Variables
        private bool disposed = false;
        /// <summary>
        /// Starts as the empty string so Output is never null before the read completes.
        /// </summary>
        private string output = "";
        private System.Diagnostics.Process processRef = null;
        private Thread readThread = null;
        private StreamReader streamRef = null;
        private bool readComplete = false;
        #endregion

        #region Constructors
        /// <summary>
        /// This constructor sets up an object to watch a redirected stream in a separate thread
        /// so the redirected output can be deterministic in time, variable in size, and results
        /// can be obtained without involving a call to WaitForExit on the process
        /// </summary>
        /// <param name="processRef">
        /// The process to watch
        /// </param>
        /// <param name="streamRef">
        /// The stream to read from the watched process
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// This exception is thrown when either argument is null.
        /// </exception>
        public RedirectedStreamReader(System.Diagnostics.Process processRef, StreamReader streamRef)
        {
            // Ensure clean if bad input and implementation constructs partial and invalid states
            this.output = "";
            // Fields are cleared before validation, so a constructor that throws below never
            // leaves a reference assigned.
            this.processRef = null;
            this.streamRef = null;
            // Check the arguments for validity
            if (processRef != null)
            {
                BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ctor: processRef is valid");
            }
            else
            {
                BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ctor: processRef is invalid");
                // Thrown before any thread is created, so a null argument never starts a reader.
                throw new System.ArgumentNullException(
                    "The RedirectedStreamReader process reference is null"
                    );
            } // end if a process argument is not null
            // Continue validity checks...
            if (streamRef != null)
            {
                BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ctor: streamRef is valid");
            }
            else
            {
                BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ctor: streamRef is invalid");
                throw new System.ArgumentNullException(
                    "The RedirectedStreamReader stream reference is null"
                    );
            } // end if a stream reader argument is not null
            // Looks like the input is valid, we can proceed, first assigning the parameters
            this.processRef = processRef;
            // Both references are assigned only after both checks pass, before the thread that
            // uses them starts.
            this.streamRef = streamRef;
            // Create the thread class
            readThread = new Thread(new ThreadStart(this.ReaderThread));
            // Test its creation
            if (readThread != null)
            {
                // Create worked, start!
                BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ctor: read thread created, starting");
                // Reading starts at once, before the caller does anything else; the thread is a
                // foreground thread by default, so it keeps the application alive until the
                // process exits.
                readThread.Start();
                BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ctor: read thread started");
            }
            else
            {
                // Create didn't work, trace emergency
                BRABEVIOTrace.WriteEntry(
                    TraceLevel.Error,
                    "RedirectedStreamReader.ctor: read thread NOT created"
                    );
            } // end if the thread was created

        } // end RedirectedStreamReader constructor
        #endregion

        #region Property Accessors
        public string Output
        {
            get
            {
                // Read without the lock; this stays the empty string until ReadToEnd returns, so
                // call WaitForExit first to get the full text.
                return (output);
            }
        } // end Output accessors
        #endregion

        #region Interface Methods
        public void Dispose()
        {
            // Second and later calls do nothing beyond setting the flag again.
            Dispose(true);
            // Take this object off the Finalize queue and prevent further 
            // finalization code from executing.
            GC.SuppressFinalize(this);
        } // end Dispose() method

        public void WaitForExit()
        {
            bool complete = false;
            // Polls readComplete under the lock until the reader thread sets it; this never
            // returns if the process never exits or never closes the stream.
            while (!complete)
            {
                lock (this)
                {
                    complete = readComplete;
                } // end critical section
                if (!complete)
                {
                    // Sleep a little (well, OK, "yield", but it behaves like a sleep)...
                    BRABEVIOTrace.WriteEntry("RedirectedStreamReader.WaitForExit: read not complete, sleeping...");
                    // Sleep(0) only gives up the rest of the time slice, so the loop keeps
                    // checking rather than pausing for a fixed time.
                    Thread.Sleep(0);
                } // end if not complete
            } // end while not complete
        } // end WaitForExit method
        #endregion

        #region Implementation Methods
        /// <summary>
        /// With disposing false nothing is released; only the disposed flag is set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called
            if (!this.disposed)
            {
                BRABEVIOTrace.WriteEntry("RedirectedStreamReader.Dispose: not disposed");
                // If disposing equals true, dispose all managed and unmanaged resources
                if (disposing)
                {
                    BRABEVIOTrace.WriteEntry("RedirectedStreamReader.Dispose: disposing");
                    // Dispose blocks until the read and the process exit are both done, so the
                    // reader thread no longer touches the fields cleared below.
                    WaitForExit();
                    BRABEVIOTrace.WriteEntry("RedirectedStreamReader.Dispose: read complete, clearing refs");
                    // Clear references
                    processRef = null;
                    streamRef = null;
                    readThread = null;
                } // end if disposing
            } // end if not disposed
            // Note disposing has been done.
            disposed = true;
        } // end Dispose()

        private void ReaderThread()
        {
            // Read the process's output stream deterministically
            lock (this)
            {
                // Reset inside the same lock as the read, so a waiter can never see true while the
                // read is pending.
                readComplete = false;
                // ReadToEnd blocks until the child closes this stream, and the lock is held the
                // whole time, so WaitForExit callers block on their lock rather than spin while
                // the read is in progress.
                output = streamRef.ReadToEnd();
            } // end critical section
            // Trace the output read
            if (output != null)
            {
                BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ReaderThread: output read is '{0}'", output);
            }
            else
            {
                BRABEVIOTrace.WriteEntry(TraceLevel.Error, "RedirectedStreamReader.ReaderThread{0}: output read is null");
            }
            // Wait for the process to exit
            BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ReaderThread: WaitingForExit");
            // The stream is drained before waiting on the process, so a child that fills the pipe
            // buffer is never left blocked writing while this thread waits for it to exit.
            processRef.WaitForExit();
            lock (this)
            {
                // Set only after both the full read and the process exit, so WaitForExit returning
                // means both have finished.
                readComplete = true;
            } // end critical section
            BRABEVIOTrace.WriteEntry("RedirectedStreamReader.ReaderThread: WaitingForExit completed");
        } // end ReaderThread
        #endregion

    } // end RedirectedStreamReader class
} // end namespace
