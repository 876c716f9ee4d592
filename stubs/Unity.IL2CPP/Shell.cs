// Stand-in for the build-tools library: runs a program and captures what it prints.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Unity.IL2CPP
{
    public static class Shell
    {
        public class ExecuteArgs
        {
            public string Executable { get; set; }

            public IEnumerable<string> Arguments { get; set; }
        }

        /// <summary>
        /// Returns the program's output and error text. A non-zero exit throws with the command
        /// line and that text.
        /// </summary>
        public static string ExecuteAndCaptureOutput(ExecuteArgs executeArgs)
        {
            var startInfo = new ProcessStartInfo(executeArgs.Executable, executeArgs.Arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    var commandLine = executeArgs.Executable + " " + string.Join(" ", executeArgs.Arguments);
                    throw new InvalidOperationException($"`{commandLine}` exited with code {process.ExitCode}:{Environment.NewLine}{output}");
                }
                return output;
            }
        }
    }
}
