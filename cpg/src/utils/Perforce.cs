/*
 * Syncs a workspace folder to its head revisions with the p4 command line run through cmd.exe.
 * Synch first lists the user's clients and picks the one whose root holds the workspace, then runs
 * p4 sync on a single reused process whose output and errors stream to the redirected callback.
 * ApplySettings and the workspace_ property must be set before Synch, since both feed the command
 * lines. The constructor searches the registry uninstall entries for an install folder.
 */
using cpg.utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace cpg.utils
{
    /// <summary>
    /// Object to control Perforce
    /// </summary>
    public class Perforce : IScm
    {
        #region PRIVATE_FIELDS
        private string perforce_folder_;
        private Process process_;
        private Action<string, int> output_callback_;
        #endregion

        #region PUBLIC_FIELDS
        public ScmSettings scm_settings_
        {
            get;
            set;
        }
        public string workspace_
        {
            get;
            set;
        }
        #endregion

        #region PRIVATE_FUNCTIONS
        /// <summary>
        /// Function to test if our workspace folder is in any of our clients
        /// </summary>
        /// <param name="client_name">name of the client whose root holds the workspace</param>
        /// <returns></returns>
        private bool IsWorkspaceInView(out string client_name)
        {
            string output;
            // The -F format prints one line per client, for example Name='dev'Root='C:\ws', which
            // the loop below parses by its quotes.
            string cmd_format = @"/C p4 -u ""{0}"" -F ""Name='%domainName%'Root='%domainMount%'"" clients";

            Process process = new Process();
            process.StartInfo = new ProcessStartInfo()
            {
                FileName = "cmd.exe",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = string.Format(cmd_format, Sanitize(scm_settings_.username)),
                CreateNoWindow = true
            };
            process.Start();
            // ReadToEnd returns only once p4 closes its output, so all client lines are in hand
            // before parsing.
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Dispose();

            var lines = new List<string>(output.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));

            client_name = "";
            string client_root = "";
            foreach (var line in lines)
            {
                client_root = "";
                client_name = "";
                int nameStart = line.IndexOf("Name=");
                int rootStart = line.IndexOf("Root=");
                if (nameStart != -1 && rootStart != -1)
                {
                    nameStart = line.IndexOf("'", nameStart);
                    rootStart = line.IndexOf("'", rootStart);
                    if (rootStart != -1 && nameStart != -1)
                    {
                        nameStart++; // jump forward
                        rootStart++;
                        int nameEnd = line.IndexOf("'", nameStart);
                        int rootEnd = line.IndexOf("'", rootStart);
                        // Cuts out the text between the quotes: for Root='C:\ws' it drops
                        // everything up to the opening quote, then everything from the closing
                        // one.
                        client_root = line.Remove(0, rootStart).Remove(rootEnd - rootStart);
                        // The first client whose root is the workspace folder or holds it, in any
                        // letter case, wins.
                        string root = client_root.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                        // Adding a separator to both sides keeps root C:\ws from matching
                        // workspace C:\ws2, while C:\ws\proj\ still starts with C:\ws\.
                        if ((workspace_ + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase)) // careful here might be more instances of this
                        {
                            client_name = line.Remove(0, nameStart).Remove(nameEnd - nameStart);
                            break;
                        }
                    }
                }
            }

            // Both fields are reset for each line, so when no line matches both are empty and the
            // folder counts as outside every client.
            if (string.IsNullOrEmpty(client_name) || string.IsNullOrEmpty(client_root))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes quotes so a value can't break out of its quoted argument on the command line
        /// </summary>
        private static string Sanitize(string value)
        {
            return value?.Replace("\"", "");
        }
        #endregion

        #region PUBLIC_FUNCTIONS
        public bool Synch()
        {
            Log("Updating Folder: " + workspace_);
            if (IsWorkspaceInView(out string client) == false)
            {
                Log("Folder not in client view");
                return false;
            }
            // -d makes the workspace the current directory for p4, so .\...#head syncs every file
            // beneath it to its latest revision.
            string cmd_format = @"/C p4 -u ""{0}"" -c ""{1}"" -d ""{2}"" sync "".\...#head""";

            process_.StartInfo.Arguments = string.Format(cmd_format, Sanitize(scm_settings_.username), Sanitize(client), Sanitize(workspace_));
            process_.Start();
            // Output and errors are streamed to Log while this call blocks until p4 exits.
            process_.BeginOutputReadLine();
            process_.BeginErrorReadLine();
            process_.WaitForExit();
            // An exit code of zero is taken as success; a folder outside every client returns
            // false before p4 sync runs.
            return this.process_.ExitCode == 0;
        }

        public Perforce()
        {
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                var local_machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                var key = local_machine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                foreach (var sub_key_name in key.GetSubKeyNames())
                {
                    using (var sub_key = key.OpenSubKey(sub_key_name))
                    {
                        var display = sub_key.GetValue("DisplayName") as string;
                        // break leaves only the subkey loop, so a match in the 32-bit view
                        // replaces one found in the 64-bit view.
                        if (display != null && display == "Helix Core Apps")
                        {
                            var folder = sub_key.GetValue("InstallLocation") as string;
                            if (Directory.Exists(folder))
                            {
                                perforce_folder_ = folder;
                                break;
                            }
                        }
                    }
                }
                key.Dispose();
                local_machine.Dispose();
            }

            process_ = new Process();
            // Only Arguments changes per call; these settings stay for every run of the reused
            // process, and EnableRaisingEvents is needed for Exited to fire.
            process_.StartInfo.RedirectStandardOutput = true;
            process_.StartInfo.RedirectStandardError = true;
            process_.EnableRaisingEvents = true;
            process_.OutputDataReceived += this.OnOutputDataRecieved;
            process_.ErrorDataReceived += this.OnOutputDataRecieved;

            process_.StartInfo.UseShellExecute = false;
            process_.StartInfo.CreateNoWindow = true;
            process_.StartInfo.FileName = "cmd.exe";

            process_.Exited += Process__Exited;
        }

        private void Process__Exited(object sender, EventArgs e)
        {
            // Ends async reading so the next Synch can call BeginOutputReadLine and
            // BeginErrorReadLine again on the same process.
            this.process_.CancelOutputRead();
            this.process_.CancelErrorRead();
        }

        /// <summary>
        /// At end of stream e.Data is null, which logs just the prefix.
        /// </summary>
        private void OnOutputDataRecieved(object sender, DataReceivedEventArgs e)
        {
            Log(e.Data);
        }

        private void Log(string text, int verbosity = 0)
        {
            // Without a callback set, output is dropped.
            output_callback_?.Invoke("[Perforce] " + text, verbosity);
        }

        public void RedirectOutput(Action<string, int> callback)
        {
            this.output_callback_ = callback;
        }

        /// <summary>
        /// Stores the settings object itself; the username is read from it at each Synch.
        /// </summary>
        public void ApplySettings(ScmSettings settings)
        {
            this.scm_settings_ = settings;
        }
        #endregion
    }
}
