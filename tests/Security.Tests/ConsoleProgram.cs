using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Security.Tests
{
    /// <summary>
    /// Runs one of the solution's console programs as its user does (under Mono here, through the
    /// built .exe beside the tests) and returns what it prints.
    /// </summary>
    internal static class ConsoleProgram
    {
        public static string Run(string assemblyName, bool monoIoMap, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + ".exe");
            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            bool mono = Type.GetType("Mono.Runtime") != null;
            var startInfo = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            if (monoIoMap)
            {
                startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            }
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
