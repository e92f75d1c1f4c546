/*
 * Tests the CMake class through its public setters and Generate. Log lines go into a concurrent
 * queue, and OnGenerateDone calls are counted, because output and completion arrive on other
 * threads. The fixture builds each CMake with two variables and a fresh source folder. The tests
 * then check the recorded command lines, the converted project files, the log text, and the copy
 * constructor of Variable.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using cpg;
using cpg.utils;
using Xunit;

namespace tests
{
    public class CMakeTests
    {
        readonly ConcurrentQueue<string> log_ = new ConcurrentQueue<string>();
        /// <summary>
        /// Incremented with Interlocked because the done handler may run on a thread other than the
        /// test's.
        /// </summary>
        int done_count_;
        /// <summary>
        /// Set by OnGenerateDone so tests can wait with a timeout instead of polling.
        /// </summary>
        readonly ManualResetEventSlim done_ = new ManualResetEventSlim();

        CMake NewCMake(Generators generator, string output_directory, params PostGenerateStep[] steps)
        {
            var variables = new ObservableCollection<Variable>
            {
                new Variable { name = "USE_A", current_value = "ON", type = VariableTypes.Bool },
                new Variable { name = "NAME_B", current_value = "b" },
            };
            var cmake = new CMake(ref variables, new ObservableCollection<PostGenerateStep>(steps));
            cmake.RedirectOutput((text, verbosity) => log_.Enqueue(text));
            cmake.OnGenerateDone += (sender, e) => { Interlocked.Increment(ref done_count_); done_.Set(); };
            cmake.SetSourceDirectory(TestData.NewFolder());
            cmake.SetOutputDirectory(output_directory);
            cmake.SetGenerator(generator);
            cmake.SetPlatform(Platforms.Win32);
            // Platform is set twice so the tests can check that only the last value, PS4, reaches
            // the command line.
            cmake.SetPlatform(Platforms.PS4);
            return cmake;
        }

        [Fact]
        public void QueuedGenerateRunsCMakeTwiceThenConvertsForPs4AndRunsTheSteps()
        {
            // cmake can't regenerate here, so the second conversion finds the projects converted.
            string output = TestData.CopyX64Solution();
            string trace = Path.Combine(TestData.NewFolder(), "trace");
            var cmake = NewCMake(Generators.VS2017, output, new PostGenerateStep { command = "touch " + trace });

            // Two calls in a row: the test expects both runs to be recorded but only one done
            // event, so the second call must not start a separate completion.
            cmake.Generate("v141");
            cmake.Generate("v141");

            Assert.True(done_.Wait(30000));
            string[] runs = File.ReadAllLines(Path.Combine(output, "cmd-record.txt"));
            Assert.Equal(2, runs.Length);
            foreach (string run in runs)
            {
                Assert.Contains("-T v141", run);
                Assert.Contains("-G Visual Studio 15 2017 Win64 -Wdev -Wdeprecated", run);
                // Exactly one -Dplatform word shows that the earlier Win32 setting was replaced
                // rather than appended.
                Assert.Single(run.Split(' '), word => word.StartsWith("-Dplatform"));
                Assert.Contains(" -Dplatform=PS4 ", run);
                Assert.Contains(" -DUSE_A=ON ", run);
                Assert.Contains(" -DNAME_B=b ", run);
            }
            Assert.Contains("Release|ORBIS", File.ReadAllText(Path.Combine(output, "x64.sln")));
            Assert.Contains("Debug|ORBIS", File.ReadAllText(Path.Combine(output, "ALL_BUILD.vcxproj")));
            Assert.Contains("Debug|ORBIS", File.ReadAllText(Path.Combine(output, "app", "app.vcxproj")));
            // The step writes trace through touch, and the extra second gives a late second
            // OnGenerateDone time to arrive before the count is checked.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(trace), 10000));
            Thread.Sleep(1000);
            Assert.Equal(1, done_count_);
        }

        [Fact]
        public void Ps4WithAnotherGeneratorConvertsNothing()
        {
            string output = TestData.CopyX64Solution();
            string solution = File.ReadAllText(Path.Combine(output, "x64.sln"));
            var cmake = NewCMake(Generators.VS2013, output);

            cmake.Generate();

            Assert.True(done_.Wait(30000));
            // VS2013 with PS4 must log this message and leave x64.sln unchanged, byte for byte.
            Assert.Contains("[CMake] Unsuported generator type for ps4 project", log_);
            Assert.Equal(solution, File.ReadAllText(Path.Combine(output, "x64.sln")));
        }

        [Fact]
        public void GenerateEndsWhenCMakeWritesMuchToStandardError()
        {
            var cmake = NewCMake(Generators.VS2017, TestData.NewFolder());

            // A wrapper of cmd.exe writes 3000 lines to standard error when the arguments hold
            // -Wdev, and generation must still signal done within 30 seconds.
            TestData.WithStandardErrorFlood("cmd.exe", "-Wdev", () => cmake.Generate());

            Assert.True(done_.Wait(30000));
        }

        [Fact]
        public void MissingSourceFolderIsLogged()
        {
            var cmake = NewCMake(Generators.VS2017, TestData.NewFolder());
            string missing = Path.Combine(TestData.NewFolder(), "missing");

            cmake.SetSourceDirectory(missing);

            // SetSourceDirectory logs a missing folder right away, with no Generate call.
            Assert.Contains("[CMake] " + missing + " Directory does not exist", log_);
        }

        [Fact]
        public void VariableCopyOwnsOnlyAListsItems()
        {
            var items = new ObservableCollection<string> { "a", "b" };
            var list = new Variable { name = "L", type = VariableTypes.List, container_info = items };
            var text = new Variable { name = "S", container_info = items };

            // Copying a List variable gives a new collection with equal items, while the copy of
            // any other type drops container_info even when the source had one.
            var list_copy = new Variable(list);
            var text_copy = new Variable(text);

            Assert.NotSame(items, list_copy.container_info);
            Assert.Equal(items, (ObservableCollection<string>)list_copy.container_info);
            Assert.Null(text_copy.container_info);
        }
    }
}
