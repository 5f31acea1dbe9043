// Stand-in for the python wrapper: runs a script under a python interpreter (by default the
// python on PATH) and hands each line it prints to the logger's wtinfo.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Intel.SSR.Wrappers.PythonWrapper
{
    public class PythonProcess
    {
        private readonly stlibs.stlibs m;
        private readonly string python;
        private readonly string arguments;

        public PythonProcess(stlibs.stlibs m) : this(m, null, null) { }

        public PythonProcess(stlibs.stlibs m, string python) : this(m, python, null) { }

        public PythonProcess(string arguments, stlibs.stlibs m) : this(m, null, arguments) { }

        public PythonProcess(stlibs.stlibs m, string python, string arguments)
        {
            this.m = m;
            this.python = python ?? DefaultPython();
            this.arguments = arguments;
        }

        private static string DefaultPython()
        {
            string[] dirs = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator);
            return new[] { "python", "python3", "python.exe" }.FirstOrDefault(p => dirs.Any(d => File.Exists(Path.Combine(d, p)))) ?? "python";
        }

        public void PyAcriptsExecute(string scriptPath)
        {
            ProcessStartInfo start = new ProcessStartInfo(python, "\"" + scriptPath + "\" " + (arguments ?? string.Empty))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    m.wtinfo(line);
                }
                process.WaitForExit();
            }
        }
    }
}
