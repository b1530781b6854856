/*
 * Starts several programs and ties their lifetimes together, so that when one exits the rest are
 * killed and a waiting caller is signalled. RunProcess adds each process to a shared list before
 * starting it, and the exit handler walks that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;

namespace ArkLauncher
{
    class MultiProcessLauncher
    {
        List<Process> processes = new List<Process>();
        /// <summary>
        /// AutoReset means one WaitOne returns after Set, and the handle then goes back to
        /// unsignalled.
        /// </summary>
        public EventWaitHandle Exited = new EventWaitHandle(false, EventResetMode.AutoReset);

        public void RunProcess(string execFile, string args = "", StringDictionary env = null)
        {
            Process process = new Process();
            try
            {
                process.StartInfo.FileName = execFile;
                process.StartInfo.Arguments = args;
                if (env != null)
                {
                    foreach (DictionaryEntry envItem in env)
                    {
                        // Add throws on a duplicate key, including one inherited from the current
                        // environment, so that program is never started.
                        process.StartInfo.EnvironmentVariables.Add(envItem.Key.ToString(), envItem.Value.ToString());
                    }

                }
                // Exited is only raised when this is set.
                process.EnableRaisingEvents = true;
                process.Exited += onExited;
                processes.Add(process);
                process.Start();


            }
            catch (Exception)
            {
                // A program that didn't start has no process for onExited to look at.
                processes.Remove(process);
            }
        }

        void onExited(object sender, EventArgs e)
        {

            // Runs on the first exit of any launched process and ends the ones still running.
            foreach (var process in processes)
            {
                if (process.HasExited == false)
                {
                    process.Kill();
                }
            }

            Exited.Set();
        }

    }
}
