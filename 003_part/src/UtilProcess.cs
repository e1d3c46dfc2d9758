/*
 * Starts external tools and gathers their output. Every LaunchProcess overload passes its
 * arguments on to the five-argument form, which fills a ProcessStartInfo and starts the process.
 * TraceFromProcess then reads the redirected error and output streams and writes them to Trace, so
 * it needs a process started without the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace DotNetParser
{
    public class UtilProcess
    {
        #region Methods for Process Execution
        public static Process LaunchProcess(string command, string args)
        {
            return LaunchProcess(command, args, null, false);
        }

        public static Process LaunchProcess(string command, string args, bool useShell)
        {
            return LaunchProcess(command, args, null, useShell);
        }

        public static Process LaunchProcess(string command, string args, bool useShell, StringDictionary envVariables)
        {
            return LaunchProcess(command, args, null, useShell, envVariables);
        }

        public static Process LaunchProcess(string command)
        {
            return LaunchProcess(command, null, null, false);
        }

        public static Process LaunchProcess(string command, bool useShell)
        {
            return LaunchProcess(command, null, null, useShell);
        }

        public static Process LaunchProcess(string command, string args, string baseDir)
        {
            return LaunchProcess(command, args, baseDir, false);
        }

        public static Process LaunchProcess(string command, string args, string baseDir, bool useShell)
        {
            return LaunchProcess(command, args, baseDir, useShell, null);
        }

        public static Process LaunchProcess(string command, string args, string baseDir, bool useShell, StringDictionary envVariables)
        {
            // Without a base directory, the working directory is the folder of the command, so
            // tools run from their own install folder.
            ProcessStartInfo startInfo = args == null ? new ProcessStartInfo(command) : new ProcessStartInfo(command, args);
            
            startInfo.WorkingDirectory = (baseDir == null ? Path.GetDirectoryName(command) : baseDir);
            startInfo.WindowStyle = (useShell ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = useShell;
            // Streams are redirected only without the shell, because redirection requires
            // UseShellExecute to be false.
            startInfo.RedirectStandardOutput = !useShell;
            startInfo.RedirectStandardError = !useShell;

            if (envVariables != null)
            {
                foreach (string key in envVariables.Keys)
                {
                    if (!envVariables.ContainsKey(key))
                    {
                        startInfo.EnvironmentVariables.Add(key.ToString(), envVariables[key]);
                    }
                    else
                    {
                        startInfo.EnvironmentVariables[key.ToString()] = envVariables[key];
                    }
                }
            }

            Process p = new Process();
            p.StartInfo = startInfo;
            try
            {
                p.Start();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            // The Process is returned even if Start threw, so callers get an object that may never
            // have run.
            return p;
        }

        public static string ReadFromProcess(Process p)
        {
            // Standard error is read in the background while standard output is read, so a full
            // error pipe cannot stall the child while this thread waits on output; the error text
            // comes first in the result.
            Task<string> errorTask = p.StandardError.ReadToEndAsync();
            string standardOutput = p.StandardOutput.ReadToEnd();
            string output = errorTask.Result + Environment.NewLine + standardOutput;
            p.StandardError.Close();
            p.StandardOutput.Close();
            return output;
        }

        public static void TraceFromProcess(Process p)
        {
            string output = ReadFromProcess(p);
            Trace.WriteLine(output);
        }
        #endregion
    }
}
