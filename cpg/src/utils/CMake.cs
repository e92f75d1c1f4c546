using cpg.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Collections.ObjectModel;

namespace cpg.utils
{
    /// <summary>
    /// List of avaiblable generators
    /// </summary>
    public enum Generators
    {
        VS2005,
        VS2008,
        VS2010,
        VS2012,
        VS2013,
        VS2015,
        VS2017,
    }
    /// <summary>
    /// List of available target platforms
    /// </summary>
    public enum Platforms
    {
        Win32,
        PS4,
    }
    /// <summary>
    /// Helper class to run cmake.exe, extending support for setting up variables and post generation steps
    /// </summary>
    public class CMake
    {
        #region CONSTS
        /// <summary>
        /// Every message is logged at level 0 unless a caller passes another level.
        /// </summary>
        const int kVerbosity = 0;
        #endregion

        #region PRIVATE_FIELDS
        private Process process_;
        private Action<string, int> output_callback_;

        private readonly ObservableCollection<Variable> variables_;
        private readonly ObservableCollection<PostGenerateStep> post_generate_steps_;

        private string source_directory_;
        private string output_directory_;
        private Generators generator_;

        private List<string> default_arguments_;

        private Platforms platform_;

        private string cmake_path_;

        private List<ProcessStartInfo> backlog_;
        #endregion

        #region PUBLIC_FIELDS
        public event EventHandler OnGenerateDone;
        #endregion

        #region PUBLIC_FUNCTIONS
        /// <summary>
        /// Sets callback to be used when outputting data.
        /// </summary>
        /// <param name="callback">callback to use for output</param>
        public void RedirectOutput(Action<string, int> callback)
        {
            output_callback_ = callback;
        }
        /// <summary>
        /// Sets source directory
        /// </summary>
        /// <param name="path">directory</param>
        public void SetSourceDirectory(string path)
        {
            if (Directory.Exists(path) == false)
            {
                output_callback_?.Invoke("[CMake] " + path + " Directory does not exist", kVerbosity);
                return;
            }
            source_directory_ = path;
        }
        /// <summary>
        /// Sets output directory
        /// </summary>
        /// <param name="path">directory</param>
        public void SetOutputDirectory(string path)
        {
            if (Directory.Exists(path) == false)
            {
                output_callback_?.Invoke("[CMake] " + path + " Directory does not exist", kVerbosity);
                return;
            }
            output_directory_ = path;
        }
        /// <summary>
        /// Sets generator type
        /// </summary>
        /// <param name="generator">generator enum from Generators</param>
        public void SetGenerator(Generators generator)
        {
            generator_ = generator;
        }
        /// <summary>
        /// Constructor to create a cmake instance
        /// </summary>
        /// <param name="variables">container for variables used for generation</param>
        /// <param name="post_generate_steps">container for post generation steps used for generation</param>
        public CMake(ref ObservableCollection<Variable> variables, ObservableCollection<PostGenerateStep> post_generate_steps)
        {
            // One long-lived process object is reused for every generate run, which is why
            // Generate checks it before starting and queues otherwise.
            process_ = new Process();
            // Without EnableRaisingEvents the Exited handler never fires, so post steps and the
            // backlog would never run.
            process_.EnableRaisingEvents = true;
            process_.OutputDataReceived += this.OnOutputDataRecieved;
            process_.ErrorDataReceived += this.OnOutputDataRecieved;

            backlog_ = new List<ProcessStartInfo>();
            process_.Exited += Process__Exited;

            variables_ = variables;
            post_generate_steps_ = post_generate_steps;

            default_arguments_ = new List<string>();
            // Both flags are appended to every generate call after the -G generator argument, in
            // this order.
            default_arguments_.Add("-Wdev"); // show developer warnings
            default_arguments_.Add("-Wdeprecated"); // show deprecated warnings

            // find path to cmake.exe
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                var key = localMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                foreach (var subkey_name in key.GetSubKeyNames())
                {
                    using (var subkey = key.OpenSubKey(subkey_name))
                    {
                        var display = subkey.GetValue("DisplayName") as string;
                        if (display != null && display == "CMake")
                        {
                            var folder = subkey.GetValue("InstallLocation") as string;
                            if (Directory.Exists(folder))
                            {
                                // Plain concatenation, so this only yields a valid path when
                                // InstallLocation already ends with a backslash, e.g. "C:\CMake\"
                                // gives "C:\CMake\bin\cmake.exe".
                                cmake_path_ = folder + "bin\\cmake.exe";
                                break;
                            }
                        }
                    }
                }
                key.Dispose();
                localMachine.Dispose();
            }
        }
        #endregion

        #region PRIVATE_FUNCTIONS
        private void OnOutputDataRecieved(object sender, DataReceivedEventArgs e)
        {
            Log(e.Data);
        }
        /// <summary>
        /// Helper function to get our stored variables to pass to cmake executable
        /// </summary>
        /// <returns> Returns a string with our variables in the format of "-DKey0=Value0" for each variable, each quoted as a whole</returns>
        private string GetCMakeArgs()
        {
            // Each argument is followed by a space, e.g. name "A" value "1" gives "\"-DA=1\" ".
            string result = "";
            foreach (var variable in variables_)
            {
                string arg = "\"-D";
                arg += Sanitize(variable.name);
                arg += "=";
                arg += Sanitize(variable.current_value) + "\"";
                result += arg + " ";
            }
            return result;
        }

        /// <summary>
        /// Removes quotes so a value can't break out of its quoted argument on the command line
        /// </summary>
        private static string Sanitize(string value)
        {
            // Returns null for null input, which concatenates as an empty string in the caller.
            return value?.Replace("\"", "");
        }

        private void Log(string text, int verbosity = kVerbosity)
        {
            output_callback_?.Invoke("[CMake] " + text, verbosity);
        }
        #endregion

        /// <summary>
        /// Launches cmake generate with our variables, generator type and output/source directories
        /// </summary>
        public void Generate(string toolset="")
        {
            // first kickoff generation
            string arguements = "/C \"\"" + this.cmake_path_ + "\"" + (string.IsNullOrEmpty(toolset)? "" : (" -T " + toolset));
            arguements += " \"" + this.source_directory_ + "\" ";

            ProcessStartInfo proc_info = new ProcessStartInfo();
            proc_info.WorkingDirectory = this.output_directory_;
            proc_info.RedirectStandardError = true;
            proc_info.RedirectStandardOutput = true;
            proc_info.UseShellExecute = false;
            proc_info.CreateNoWindow = true;
            proc_info.FileName = @"cmd.exe";
            arguements += " -G ";
            // Every generator name carries Win64, so all targets are 64-bit; a value outside the
            // enum adds nothing after -G.
            switch (generator_)
            {
                case Generators.VS2005:
                    arguements += "\"Visual Studio 8 2005 Win64\"";
                    break;
                case Generators.VS2008:
                    arguements += "\"Visual Studio 9 2008 Win64\"";
                    break;
                case Generators.VS2010:
                    arguements += "\"Visual Studio 10 2010 Win64\"";
                    break;
                case Generators.VS2012:
                    arguements += "\"Visual Studio 11 2012 Win64\"";
                    break;
                case Generators.VS2013:
                    arguements += "\"Visual Studio 12 2013 Win64\"";
                    break;
                case Generators.VS2015:
                    arguements += "\"Visual Studio 14 2015 Win64\"";
                    break;
                case Generators.VS2017:
                    arguements += "\"Visual Studio 15 2017 Win64\"";
                    break;
            }
            foreach (string default_argument in default_arguments_)
            {
                arguements += " ";
                arguements += default_argument;
            }
            arguements += " ";
            arguements += GetCMakeArgs();

            // Closes the outer quote opened right after /C so cmd treats everything as one
            // command.
            arguements += "\"";
            proc_info.Arguments = arguements;

            // A default Process has an empty FileName, marking the first run; otherwise the
            // request waits until the current run exits.
            if (process_.StartInfo.FileName == "" || process_.HasExited) // if we don't have a procces to start use this one
            {
                process_.StartInfo = proc_info;
                process_.Start();
                process_.BeginOutputReadLine();
                process_.BeginErrorReadLine();
            }
            else // put this one in the backlog
            {
                backlog_.Add(proc_info);
            }
        }

        private void Process__Exited(object sender, EventArgs e)
        {
            // Stops async reading before StartInfo is replaced and BeginOutputReadLine and
            // BeginErrorReadLine are called again for the next backlog entry.
            process_.CancelOutputRead();
            process_.CancelErrorRead();
            
            // cmake finished so now let's start post generate 

            // Step 1 - perform ps4 extra steps if we're building for ps4
            if (this.platform_ == Platforms.PS4)
            {
                ps4_generator.Generator generator = new ps4_generator.Generator();
                generator.SetLogFunc(this.Log);
                switch (this.generator_)
                {
                    case Generators.VS2015:
                        // Only VS2015 and VS2017 get the extra steps; other generators are just
                        // logged.
                        generator.Generate(this.output_directory_, @"\CMakeFiles", false, "VS2015");
                        break;
                    case Generators.VS2017:
                        generator.Generate(this.output_directory_, @"\CMakeFiles", false, "VS2017");
                        break;
                    default:
                        Log("Unsuported generator type for ps4 project");
                        break;
                }
            }

            // Step 2 - do post generate steps
            Process process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Each step's string becomes the cmd.exe arguments; steps are started one after
            // another without waiting for the previous one to end.
            foreach (var post_generate_step in post_generate_steps_)
            {
                string arguments = (string)post_generate_step;

                process.StartInfo.Arguments = arguments;
                process.Start();
            }
            process.Dispose();

            // Step 3
            // act upon backlog to generate
            if (this.backlog_.Count != 0)
            {
                // First in, first out: the oldest queued request runs next, and OnGenerateDone is
                // raised only once the backlog is empty.
                process_.StartInfo = backlog_[0];
                backlog_.RemoveAt(0);
                process_.Start();
                process_.BeginOutputReadLine();
                process_.BeginErrorReadLine();
            }
            else
                OnGenerateDone?.Invoke(this, null);
        }
        /// <summary>
        /// Sets target platform for generation
        /// </summary>
        /// <param name="platform">platform enum from Platforms</param>
        public void SetPlatform(Platforms platform)
        {
            // Removes the previous "-Dplatform=" entry so only one platform argument is ever
            // passed; the first call removes nothing harmless when the default Win32 entry was
            // never added.
            default_arguments_.Remove("-Dplatform=" + platform_.ToString()); // remove previous platform that was set
            platform_ = platform;
            default_arguments_.Add("-Dplatform=" + platform.ToString());
        }
    }
}
