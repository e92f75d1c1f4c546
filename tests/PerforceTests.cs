/*
 * Tests Perforce.Synch against a server folder named by P4PORT, which holds a client file whose
 * content is a root folder and a depot with one source file. Each Perforce gets user dev and logs
 * into a concurrent queue. The tests check a sync under a client root, a flood on standard error,
 * and picking a client by whole root path. They also check refusing a folder outside every root,
 * and building CMake and Perforce when uninstall entries lack InstallLocation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using cpg;
using cpg.utils;
using Xunit;

namespace tests
{
    public class PerforceTests
    {
        readonly ConcurrentQueue<string> log_ = new ConcurrentQueue<string>();
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own client root.
        /// </summary>
        readonly string client_root_ = TestData.NewFolder();

        /// <summary>
        /// Points the p4 stand-in at a new server folder with one client and one depot file.
        /// </summary>
        Perforce NewPerforce()
        {
            string server = TestData.NewFolder();
            Directory.CreateDirectory(Path.Combine(server, "clients"));
            File.WriteAllText(Path.Combine(server, "clients", "dev_client"), client_root_);
            Directory.CreateDirectory(Path.Combine(server, "depot", "src"));
            File.WriteAllText(Path.Combine(server, "depot", "src", "main.cpp"), "int main() {}");
            // P4PORT is process-wide, so each NewPerforce call points every later sync at its new
            // server.
            Environment.SetEnvironmentVariable("P4PORT", server);

            var perforce = new Perforce();
            perforce.ApplySettings(new ScmSettings { username = "dev" });
            perforce.RedirectOutput((text, verbosity) => log_.Enqueue(text));
            return perforce;
        }

        [Fact]
        public void SynchUpdatesAFolderUnderAClientRoot()
        {
            var perforce = NewPerforce();
            // The workspace is a subfolder of the client root, and the depot's src/main.cpp must
            // appear under it.
            perforce.workspace_ = Path.Combine(client_root_, "game");
            Directory.CreateDirectory(perforce.workspace_);

            Assert.True(perforce.Synch());
            Assert.Equal("int main() {}", File.ReadAllText(Path.Combine(perforce.workspace_, "src", "main.cpp")));
        }

        [Fact]
        public void SynchEndsWhenP4WritesMuchToStandardError()
        {
            var perforce = NewPerforce();
            perforce.workspace_ = client_root_;

            TestData.WithStandardErrorFlood("p4", "sync", () =>
            {
                var synch = Task.Run(() => perforce.Synch());
                // Synch runs on a task so the 30-second wait can fail the test instead of hanging
                // it.
                Assert.True(synch.Wait(30000) && synch.Result);
            });
        }

        [Fact]
        public void SynchUsesTheClientWhoseRootHoldsTheFolderNotOneThatIsAPrefixOfIt()
        {
            var perforce = NewPerforce();
            // x_client's root is client_root_ followed by 2, so dev_client's root is a string
            // prefix of the workspace without being its parent folder; Synch must still succeed.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("P4PORT"), "clients", "x_client"), client_root_ + "2");
            perforce.workspace_ = Path.Combine(client_root_ + "2", "game");
            Directory.CreateDirectory(perforce.workspace_);

            Assert.True(perforce.Synch());
        }

        [Fact]
        public void UninstallEntriesWithoutInstallLocationAreSkipped()
        {
            // Stands the CMake and Perforce entries aside, for entries of the same names that lack
            // InstallLocation.
            string uninstall = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall");
            // The aside folder sits next to uninstall so the entries can be moved back in finally.
            string aside = Path.Combine(uninstall, "..", "cpg-tests-aside");
            var entries = new[] { ("cmake", "CMake"), ("helix core apps", "Helix Core Apps") };
            Directory.CreateDirectory(aside);
            try
            {
                foreach (var (folder, name) in entries)
                {
                    // Each entry is moved away and replaced by one with the same DisplayName but
                    // no InstallLocation value.
                    Directory.Move(Path.Combine(uninstall, folder), Path.Combine(aside, folder));
                    Directory.CreateDirectory(Path.Combine(uninstall, "no location " + folder));
                    File.WriteAllText(Path.Combine(uninstall, "no location " + folder, "values.xml"),
                        "<values><value name=\"DisplayName\" type=\"string\">" + name + "</value></values>");
                }
                var variables = new ObservableCollection<Variable>();

                // Construction alone is the check: the test passes if neither constructor throws.
                new CMake(ref variables, new ObservableCollection<PostGenerateStep>());
                new Perforce();
            }
            finally
            {
                // Restoring runs even when a constructor throws, deleting the added entries before
                // moving the originals back.
                foreach (var (folder, name) in entries)
                {
                    Directory.Delete(Path.Combine(uninstall, "no location " + folder), true);
                    Directory.Move(Path.Combine(aside, folder), Path.Combine(uninstall, folder));
                }
                Directory.Delete(aside);
            }
        }

        [Fact]
        public void SynchRefusesAFolderUnderNoClientRoot()
        {
            var perforce = NewPerforce();
            perforce.workspace_ = TestData.NewFolder();

            // A folder outside every client root makes Synch return false and log this message.
            Assert.False(perforce.Synch());
            Assert.Contains("[Perforce] Folder not in client view", log_);
        }
    }
}
