using System;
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

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cpg-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
