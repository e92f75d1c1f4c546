/*
 * Tests ps4_generator's Generator on a copy of the x64 test solution, reading the converted
 * MSBuild files with LINQ to XML. One test checks every converted project, the utility project and
 * the solution. Another breaks single projects to see which are logged and which are left
 * unchanged. The last checks which verbosities reach the log function. Parallel runs are turned
 * off for the whole test assembly, so tests that change PATH, P4PORT or shared files never
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ps4_generator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    public class GeneratorTests
    {
        /// <summary>
        /// MSBuild elements live in this namespace, so Descendants needs ns + name to find them.
        /// </summary>
        static readonly XNamespace ns = "http://schemas.microsoft.com/developer/msbuild/2003";

        static string Value(XDocument project, string name)
        {
            // First throws when no such element exists, which fails the calling test.
            return project.Descendants(ns + name).First().Value;
        }

        static IEnumerable<string> Includes(XDocument project, string name)
        {
            return project.Descendants(ns + name).Select(item => (string)item.Attribute("Include"));
        }

        [Fact]
        public void X64SolutionIsConvertedToOrbis()
        {
            string dir = TestData.CopyX64Solution();

            new Generator().Generate(dir, @"\CMakeFiles", false, "VS2017");

            // Each project's GUID ends in the paired digit, so lib is expected to end in 0003.
            foreach (var (name, guid) in new[] { ("app", 2), ("lib", 3), ("shared", 4) })
            {
                var project = XDocument.Load(Path.Combine(dir, name, name + ".vcxproj"));
                Assert.Equal("15.0", (string)project.Root.Attribute("ToolsVersion"));
                Assert.Equal(new[] { "Debug|ORBIS", "Release|ORBIS" }, Includes(project, "ProjectConfiguration"));
                Assert.Equal("{4A1B2C3D-0000-4000-8000-00000000000" + guid + "}", Value(project, "ProjectGuid"));
                Assert.Equal(new[] { @"C:\src\" + name + @"\" + name + ".h" }, Includes(project, "ClInclude"));
                Assert.Contains(@"C:\src\" + name + @"\" + name + ".cpp", Includes(project, "ClCompile"));
                Assert.Empty(Includes(project, "CustomBuild"));
                Assert.Equal("_DEBUG;CMAKE_INTDIR=\"Debug\";%(PreprocessorDefinitions);", Value(project, "PreprocessorDefinitions"));
                Assert.Equal("WarningsOff", Value(project, "Warnings"));
                Assert.Equal("true", Value(project, "WarningsAsErrors"));
                // Only the PropertyGroup whose single attribute is the Release|ORBIS condition
                // holds OutDir, and Single fails if none or several match.
                var release = project.Descendants(ns + "PropertyGroup").Single(group => group.Attributes().Count() == 1
                    && (string)group.Attribute("Condition") == "'$(Configuration)|$(Platform)'=='Release|ORBIS'");
                Assert.Equal(@"C:\src\build\" + name + @"\Release\", release.Element(ns + "OutDir").Value);
                Assert.True(File.Exists(Path.Combine(dir, name, "user.vcxproj")));
            }

            var application = XDocument.Load(Path.Combine(dir, "app", "app.vcxproj"));
            Assert.Equal(@"..\lib\Debug\lib.a;", Value(application, "AdditionalDependencies"));
            Assert.Equal("C:/src/lib/Debug;%(AdditionalLibraryDirectories)", Value(application, "AdditionalLibraryDirectories"));

            var utility = XDocument.Load(Path.Combine(dir, "ALL_BUILD.vcxproj"));
            Assert.Equal(new[] { "Debug|ORBIS", "Release|ORBIS" }, Includes(utility, "ProjectConfiguration"));
            Assert.Equal(new[] { @"C:\src\build\CMakeFiles\version.rule" }, Includes(utility, "CustomBuild"));
            Assert.True(File.Exists(Path.Combine(dir, "user.vcxproj")));

            string solution = File.ReadAllText(Path.Combine(dir, "x64.sln"));
            // No x64 text may remain anywhere in the converted solution.
            Assert.DoesNotContain("x64", solution);
            Assert.Contains("Release|ORBIS = Release|ORBIS", solution);
        }

        static string Edit(string dir, string name, Func<string, string> edit)
        {
            // Returns the edited text so a test can compare the file after Generate with it
            // exactly.
            string path = Path.Combine(dir, name, name + ".vcxproj"), text = edit(File.ReadAllText(path));
            File.WriteAllText(path, text);
            return text;
        }

        [Fact]
        public void ProjectsThatLackPartsAreLoggedAndLeftOrConverted()
        {
            string dir = TestData.CopyX64Solution();
            // lib becomes an unknown Makefile type, shared loses OutDir, and app loses ClCompile.
            // lib and shared must stay as edited, while app is still converted and its missing
            // node is logged.
            string unknown = Edit(dir, "lib", text => text.Replace("StaticLibrary", "Makefile"));
            string no_out_dir = Edit(dir, "shared", text => text.Replace("<OutDir", "<IntDir").Replace("</OutDir>", "</IntDir>"));
            Edit(dir, "app", text => text.Replace("<ClCompile>", "<Midl>").Replace("</ClCompile>", "</Midl>"));
            var log = new List<string>();
            var generator = new Generator();
            generator.SetLogFunc((message, verbosity) => log.Add(message));

            generator.Generate(dir, @"\CMakeFiles", false, "VS2017");

            Assert.Equal(unknown, File.ReadAllText(Path.Combine(dir, "lib", "lib.vcxproj")));
            Assert.Contains("Unknown project type. Project not converted", log);
            Assert.Equal(no_out_dir, File.ReadAllText(Path.Combine(dir, "shared", "shared.vcxproj")));
            Assert.Contains("Debug|ORBIS", File.ReadAllText(Path.Combine(dir, "app", "app.vcxproj")));
            Assert.Contains("Unable to find compile options or preproseccor definitions node", log);
        }

        [Fact]
        public void LogForwardsWarningsAndErrorsButNotInfo()
        {
            var log = new List<int>();
            new Generator().SetLogFunc((message, verbosity) => log.Add(verbosity));

            // Generator.Log is static, yet it reaches the function set on an instance here; Info
            // is expected to be dropped.
            foreach (var verbosity in new[] { Verbosity.Info, Verbosity.Warning, Verbosity.Error })
                Generator.Log("message", verbosity);

            Assert.Equal(new[] { (int)Verbosity.Warning, (int)Verbosity.Error }, log);
        }
    }
}
