using System;
using System.Diagnostics;
using System.IO;

namespace tests
{
    static class TestData
    {
        /// <summary>
        /// Copies the small x64 solution of data/x64, laid out as CMake writes it for VS2017, into a new folder.
        /// </summary>
        public static string CopyX64Solution()
        {
            string from = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "x64");
            string to = NewFolder();
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return to;
        }

        /// <summary>
        /// Runs action with a wrapper of program first on PATH: when program's arguments hold word, it
        /// writes 3000 lines to standard error, then hands on to program further down PATH.
        /// </summary>
        public static void WithStandardErrorFlood(string program, string word, Action action)
        {
            string folder = NewFolder(), wrapper = Path.Combine(folder, program), path = Environment.GetEnvironmentVariable("PATH");
            File.WriteAllText(wrapper, "#!/usr/bin/env bash\n[[ \" $* \" == *\" " + word + " \"* ]] && yes 'warning: a message on standard error' | head -n 3000 >&2\n"
                + "PATH=\"${PATH#*:}\" exec " + program + " \"$@\"\n");
            Process.Start("chmod", "+x " + wrapper).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try { action(); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cpg-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
