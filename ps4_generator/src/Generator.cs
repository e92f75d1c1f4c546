/*
 * Converts every C++ project found under a solution directory into an ORBIS-platform project in
 * place, then retargets each solution file. Generate classifies each project by its
 * ConfigurationType. GeneratePs4Proj loads the matching template resource into a reused Document,
 * sets its ToolsVersion, and copies the GUID, items, compile options, link settings and output
 * directories from the source before Save overwrites the original .vcxproj. Logging runs through
 * static state shared by every Generator instance: an accumulated string, a minimum verbosity and
 * a delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Xml;

namespace ps4_generator
{
    /// <summary>
    /// Receives each message that passes the verbosity filter, with its Verbosity value cast to
    /// int.
    /// </summary>
    public delegate void LogDelegate(string message, int verbosity);
    /// <summary>
    /// Chooses the ToolsVersion that SetToolset writes; Undefined leaves the template's value
    /// untouched.
    /// </summary>
    enum VSVersion
    {
        Undefined = -1,
        VS2015 = 0,
        VS2017 = 1,
        VS2019 = 2
    }
    /// <summary>
    /// Ordered by severity: Log compares these values numerically, so a new level must be placed by
    /// rank.
    /// </summary>
    public enum Verbosity {
        Info,
        Warning,
        Error
    }
    public class Generator
    {
        /// <summary>
        /// Derived from the source project's ConfigurationType; kUnknown projects are skipped
        /// without being written.
        /// </summary>
        enum ProjectType
        {
            kApplication = 0,
            kStatic = 1, // Library
            kDynamic = 2, // Library
            kUtility = 3, // custom cmake steps
            kUnknown = 4
        }
        /// <summary>
        /// Copied by value into every step, but its Document fields are references, so all steps
        /// edit the same template and source documents.
        /// </summary>
        struct WorkingSet
        {
            /// <summary>
            /// Taken from the source root element and used when creating template elements, so new
            /// elements share the project namespace instead of being serialized with an empty
            /// xmlns.
            /// </summary>
            public string xmlns;
            public Document win32_document;
            public Document template;
            public ProjectType type;
            public string project_path;
            public VSVersion vs_version;
        }
        #region LOGGING
        private static void DefaultLogFunc(string message, int verbosity)
        {
            Debug.WriteLine(message);
        }
        /// <summary>
        /// Collects every formatted message, filtered or not, across all instances, concatenated
        /// without separators.
        /// </summary>
        static String log_string {get; set;}
    
        private void Shutdown()
        {
        }
        /// <summary>
        /// Logs only when expr is true and returns its negation, so callers pass the failure
        /// condition and get back an ok flag. For example, LogIf(count == 0, ...) with count 0 logs
        /// and returns false.
        /// </summary>
        public static bool LogIf(bool expr, string message, Verbosity verbosity = Verbosity.Warning, object[] args = null) {
            if(expr)
                Log(message, verbosity, args);
            return !expr;
        }
        public static void Log (string message, Verbosity verbosity = Verbosity.Warning, object[] args = null) {
            // Without args the message is used verbatim, so braces need no escaping; with args it
            // goes through String.Format.
            string s = (args == null ? message : String.Format(message, args));
            Generator.log_string += s;
            // The message is appended to log_string before this filter, so suppressed messages
            // still accumulate.
            if(verbosity >= log_verbosity_)
                log_func_?.Invoke(s, (int)verbosity);   
        }
        public void SetLogFunc(LogDelegate log_func)
        {
            Generator.log_func_ = log_func;
        }
        public void SetVerbosity(Verbosity verbosity) {
            Generator.log_verbosity_ = verbosity;
        }
        #endregion LOGGING


        bool output_logs_ = false;


        /// <summary>
        /// Keys match exactly and case-sensitively; any other string maps to Undefined in Generate.
        /// </summary>
        readonly Dictionary<string, VSVersion> vs_versions_ = new Dictionary<string, VSVersion>{
            {"VS2015", VSVersion.VS2015},
            {"VS2017", VSVersion.VS2017},
            {"VS2019", VSVersion.VS2019}
        };

        /// <summary>
        /// Static, so SetLogFunc and SetVerbosity on any instance change logging for all of them.
        /// </summary>
        static LogDelegate log_func_ = DefaultLogFunc;
        static Verbosity log_verbosity_ = Verbosity.Warning;

        /// <summary>
        /// Returns at once when solution_dir does not exist. excludes_ is a comma-separated list,
        /// and each entry is joined to solution_dir by plain concatenation, so one of the two must
        /// supply the path separator. For example, solution_dir C:\sln\ with the entry external
        /// gives C:\sln\external.
        /// </summary>
        public void Generate(string solution_dir, string excludes_, bool output_logs, string vs_version = "VS2015")
        {
            if (!Directory.Exists(solution_dir))
                return;
            output_logs_ = output_logs;
            bool ok = true;
            // Both searches recurse into subdirectories, so nested projects and solutions are
            // converted as well.
            string[] solution = Directory.GetFiles(solution_dir, "*.sln", SearchOption.AllDirectories);
            string[] project = Directory.GetFiles(solution_dir, "*.vcxproj", SearchOption.AllDirectories);
            string[] excludes = String.IsNullOrEmpty(excludes_)? null : excludes_.Split(',');

            if (excludes != null) {

                for (int i = 0; i < project.Length; i++) {
                    bool found = false;
                    foreach (string s in excludes)
                    {
                        string search = solution_dir + s;
                        // A substring test: an entry excludes every project whose full path
                        // contains solution_dir plus that entry, including folders that merely
                        // start with the same name.
                        found = project[i].Contains(search);
                        if (found) {
                            // Excluded projects are blanked instead of removed, so the array keeps
                            // its length and the conversion loop skips empty entries.
                            project[i] = "";
                            break;
                        }
                    }
                }
            }

            // Only a missing .sln stops the run; with no projects the loop below is empty and the
            // solutions are still rewritten.
            ok = LogIf(solution == null || solution.Length == 0 || project == null, "Solution or projects not found");
            if (ok)
            {
                WorkingSet working_set = new WorkingSet();

                // One source Document and one template Document serve all projects; each Load
                // replaces their content and refreshes the cached nodes.
                working_set.win32_document = new Document();
                working_set.template = new Document();
                working_set.vs_version = vs_versions_.ContainsKey(vs_version) ? vs_versions_[vs_version] : VSVersion.Undefined;
                foreach (string curr_project in project)
                {
                    if(curr_project.Length == 0) {
                        continue;
                    }    
                    working_set.win32_document.Load(curr_project);
                    working_set.project_path = curr_project;
                    // Index 1 expects the XML declaration as child 0 and the Project element as
                    // child 1.
                    working_set.xmlns = working_set.win32_document.ChildNodes[1].NamespaceURI;
                    
                    working_set.type = GetProjectType(working_set.win32_document);


                    // ok is overwritten for each project, and Generate returns nothing, so
                    // per-project results reach callers only through the log.
                    ok = GeneratePs4Proj(working_set);

                    // Both messages use Info, so they appear only after verbosity is lowered to
                    // Info; the default Warning hides them.
                    LogIf(ok, "Succesfully converted project {0}", Verbosity.Info, new object[] { curr_project });
                    LogIf(!ok, "Unable to generate PS4 project from the project {0}", Verbosity.Info, new object[] { curr_project });
                }
                foreach (string sol in solution)
                {
                    // ConvertSolution returns true whenever it finishes, so a success message is
                    // logged for each solution it rewrites.
                    LogIf(ConvertSolution(sol), "Successfully converted solution {0}", Verbosity.Info, new object[] { sol });
                }
            }
            Shutdown();
        }
        /// <summary>
        /// Returns false for an empty project, an unknown type or a failed step in the type's
        /// chain. Utility projects return true once saved.
        /// </summary>
        private bool GeneratePs4Proj(WorkingSet set)
        {
            if (set.win32_document.FirstChild == null)
            {
                Generator.Log("project file is empty. Project not converted");
                return false;
            }
            else if (set.type == ProjectType.kUnknown)
            {
                Generator.Log("Unknown project type. Project not converted");
                return false;
            }


            // These names are not existing .vcxproj paths, so Document.Load reads them as template
            // resources.
            switch (set.type)
            {
                case ProjectType.kStatic:
                    set.template.Load("_static");
                    break;
                case ProjectType.kUtility:
                    set.template.Load("utility");
                    break;
                case ProjectType.kApplication:
                    set.template.Load("application");
                    break;
                case ProjectType.kDynamic:
                    set.template.Load("shared");
                    break;
            }
            // Runs before the per-type steps, so utility projects get the toolset too.
            SetToolset(set);

            switch (set.type)
            {
                case ProjectType.kStatic:
                    return GenerateStaticLib(set);
                case ProjectType.kApplication:
                    return GenerateApplication(set);
                case ProjectType.kDynamic:
                    return GenerateDynamicLib(set);
                // Utility projects only receive their items and are saved; their GUID, compile
                // options and output directories are not transferred.
                case ProjectType.kUtility:
                    SetIncludesAndCompiles(set);
                    Save(set);
                    break;
            }

            return true;
        }
        /// <summary>
        /// Reads ConfigurationType from the first PropertyGroup labelled Configuration, so a
        /// project with several such groups is classified by the first one only. Any value other
        /// than the four listed gives kUnknown.
        /// </summary>
        private ProjectType GetProjectType(XmlDocument project)
        {
            var configuration = ParseUtils.GetElementByAttributeValue(project.GetElementsByTagName("PropertyGroup"), "Label", "Configuration");
            if (configuration == null)
                return ProjectType.kUnknown;
            var configuration_type = ParseUtils.GetChildNode(configuration, "ConfigurationType");

            switch (configuration_type.InnerText)
            {
                case "StaticLibrary":
                    return ProjectType.kStatic;
                case "Utility":
                    return ProjectType.kUtility;
                case "DynamicLibrary":
                    return ProjectType.kDynamic;
                case "Application":
                    return ProjectType.kApplication;
            }
            return ProjectType.kUnknown;
        }
        /// <summary>
        /// Copies the source ProjectGuid into the template's Globals group, so the converted
        /// project keeps the GUID the solution file refers to. Fails when either document lacks a
        /// Globals group or the template has no ProjectGuid.
        /// </summary>
        private bool SetGUID(WorkingSet set)
        {
            XmlNode globals_ns_win32 = ParseUtils.GetElementByAttributeValue(set.win32_document.GetElementsByTagName("PropertyGroup"), "Label", "Globals");
            if (globals_ns_win32 == null)
                return false;
            XmlNode win32Guid = ParseUtils.GetChildNode(globals_ns_win32, "ProjectGuid");


            XmlNode globals_ns = ParseUtils.GetElementByAttributeValue(set.template.GetElementsByTagName("PropertyGroup"), "Label", "Globals");
            if (globals_ns == null)
                return false;
            XmlNode psGuid = ParseUtils.GetChildNode(globals_ns, "ProjectGuid");

            if (psGuid == null)
                return false;
            psGuid.InnerText = win32Guid.InnerText;

            return true;
        }

        private bool GenerateStaticLib(WorkingSet set)
        {
            // The && chain stops at the first step that returns false, so later steps and Save are
            // skipped and the project file on disk is left as it was.
            return SetGUID(set)&&SetIncludesAndCompiles(set) && SetCompileOptions(set) && SetOutputDirectory(set) && SetOutputDir(set) && Save(set);
        }

        private bool GenerateApplication(WorkingSet set)
        {
            // Applications also get their Link settings converted, before compile options are
            // applied.
            return SetGUID(set) && SetIncludesAndCompiles(set) && LinkLibs(set) && SetCompileOptions(set) && SetOutputDirectory(set) && SetOutputDir(set) && Save(set);
        }

        private bool GenerateDynamicLib(WorkingSet set)
        {

            return SetGUID(set) && SetIncludesAndCompiles(set) && SetCompileOptions(set) && SetOutputDirectory(set) && SetOutputDir(set) && Save(set);
        }

        /// <summary>
        /// A missing WarningLevel counts as /w, which ConvertWarningLevel turns into WarningsOff. A
        /// missing TreatWarningAsError counts as false, and when present its text is copied
        /// verbatim.
        /// </summary>
        private bool SetWarningLevel(XmlNode win32_compile_options, XmlNode template_compile_options, WorkingSet set)
        {
            XmlNode node = ParseUtils.GetNodeByName(win32_compile_options.ChildNodes, "ClCompile");
            if (node == null)
            {
                return false;
            }
            XmlNode warning_level = ParseUtils.GetNodeByName(node.ChildNodes, "WarningLevel");
            XmlNode warnings_as_errors = ParseUtils.GetNodeByName(node.ChildNodes, "TreatWarningAsError");

            string  old_warning_value = (warning_level != null ? warning_level.InnerText : "/w"),
                    old_warnings_errors_value = (warnings_as_errors != null ? warnings_as_errors.InnerText : "false");

            string new_warning_value = Utils.ConvertWarningLevel(old_warning_value);

            node = ParseUtils.GetNodeByName(template_compile_options.ChildNodes, "ClCompile");
            if (node == null)
                return false;

            // The template's ClCompile must already contain Warnings and WarningsAsErrors
            // elements; they are overwritten here, never created.
            ParseUtils.GetNodeByName(node.ChildNodes, "Warnings").InnerText = new_warning_value;
            ParseUtils.GetNodeByName(node.ChildNodes, "WarningsAsErrors").InnerText = old_warnings_errors_value;

            return true;
        }
        /// <summary>
        /// Debug and Release are handled independently and the helpers' results are ignored, so a
        /// missing include, define or header node never stops the conversion. This method always
        /// returns true.
        /// </summary>
        private bool SetCompileOptions(WorkingSet set)
        {

            if (set.win32_document.debug_properties != null)
            {
                SetAdditionalIncludes(set.win32_document.debug_properties, set.template.debug_properties, set);
                SetWarningLevel(set.win32_document.debug_properties, set.template.debug_properties, set);
                SetDefines(set.win32_document.debug_properties, set.template.debug_properties, set);
                SetPcHProperties(set.win32_document.debug_properties, set.template.debug_properties, set);
            }

            if (set.win32_document.release_properties != null)
            {
                SetAdditionalIncludes(set.win32_document.release_properties, set.template.release_properties, set);
                SetWarningLevel(set.win32_document.release_properties, set.template.release_properties, set);
                SetDefines(set.win32_document.release_properties, set.template.release_properties, set);
                SetPcHProperties(set.win32_document.release_properties, set.template.release_properties, set);
            }

            return true;
        }
        /// <summary>
        /// Acts only when the source ClCompile has both PrecompiledHeader and
        /// PrecompiledHeaderOutputFile. The usage setting overwrites or adds the template's
        /// PrecompiledHeader. An AdditionalOptions element holding %(AdditionalOptions) is added if
        /// absent so inherited options are kept, and a copy of the output-file element is appended.
        /// </summary>
        private bool SetPcHProperties(XmlNode win32_compile_options, XmlNode template_compile_options, WorkingSet set)
        {
            XmlNode node = ParseUtils.GetNodeByName(win32_compile_options.ChildNodes, "ClCompile");
            if (node == null)
            {
                return false;
            }

            XmlNode win32PchUseProp = ParseUtils.GetNodeByName(node.ChildNodes, "PrecompiledHeader");
            XmlNode win32PchOutProp = ParseUtils.GetNodeByName(node.ChildNodes, "PrecompiledHeaderOutputFile");

            if (win32PchUseProp != null && win32PchOutProp != null)
            {
                node = ParseUtils.GetNodeByName(template_compile_options.ChildNodes, "ClCompile");
                string win32_prop_use = win32PchUseProp.InnerText;
                XmlNode ps4PchUseProp = ParseUtils.GetNodeByName(node.ChildNodes, "PrecompiledHeader");
                if (ps4PchUseProp == null)
                {
                    // ImportNode makes a copy owned by the template, because a node from the
                    // source document cannot be appended to it directly.
                    XmlNode newNode = set.template.ImportNode(win32PchUseProp, true);
                    newNode.InnerText = win32_prop_use;
                    node.AppendChild(newNode);
                }
                else
                {
                    ps4PchUseProp.InnerText = win32_prop_use;
                }
                ps4PchUseProp = ParseUtils.GetNodeByName(node.ChildNodes, "AdditionalOptions");
                if (ps4PchUseProp == null)
                {
                    XmlNode addOptions = set.template.CreateElement("AdditionalOptions", set.xmlns);
                    node.AppendChild(addOptions);
                    addOptions.InnerText = "%(AdditionalOptions)";
                }
                node.AppendChild(set.template.ImportNode(win32PchOutProp, true));
            }
            return true;
        }

        /// <summary>
        /// Appends every ClInclude, then every ClCompile, then every CustomBuild item from the
        /// source into the template's last ItemGroup, so each template must end with the group
        /// meant for sources. Fails only when the template has no ItemGroup.
        /// </summary>
        private bool SetIncludesAndCompiles(WorkingSet set)
        {

            XmlNodeList item_group = set.template.GetElementsByTagName("ItemGroup");
            if (item_group == null || item_group.Count == 0)
                return false;
            XmlNode last = item_group[item_group.Count - 1];
            foreach (XmlNode win32_incl in set.win32_document.includes)
            {
                last.AppendChild(set.template.ImportNode(win32_incl, true));
            }
            foreach (XmlNode win32_compile in set.win32_document.compiles)
            {
                last.AppendChild(set.template.ImportNode(win32_compile, true));
            }
            foreach (var custom_ab in set.win32_document.custom_build_steps)
            {
                last.AppendChild(set.template.ImportNode(custom_ab, true));
            }
            return true;
        }

        /// <summary>
        /// The recursive search finds the first AdditionalIncludeDirectories in document order,
        /// whichever tool element holds it, and a copy goes under the template's ClCompile. Returns
        /// false when the source has none.
        /// </summary>
        private bool SetAdditionalIncludes(XmlNode win32_compile_options, XmlNode template_compile_options, WorkingSet set)
        {
            XmlNode win32_additional = ParseUtils.GetNodeByName(win32_compile_options.ChildNodes, "AdditionalIncludeDirectories", true);
            if(win32_additional == null)
                return false;
            XmlNode template_additional = ParseUtils.GetNodeByName(template_compile_options.ChildNodes, "ClCompile");
            template_additional.AppendChild(set.template.ImportNode(win32_additional, true));
            return true;
        }
        /// <summary>
        /// Builds one new PropertyGroup per configuration, each holding a copy of the source x64
        /// OutDir with its Condition retargeted to ORBIS, and appends both groups to the template's
        /// Project element. The groups' own Condition attribute is created empty; the condition
        /// lives on the copied OutDir.
        /// </summary>
        private bool SetOutputDirectory(WorkingSet set)
        {
            

            XmlNodeList out_dir_conds = set.win32_document.GetElementsByTagName("OutDir");
            if(out_dir_conds == null)
                return false;
            
            XmlNode new_out_dir = set.template.CreateElement("PropertyGroup", set.xmlns);
            new_out_dir.Attributes.Append(set.template.CreateAttribute("Condition"));

            // Only x64 conditions are looked for. A project without a Debug|x64 or Release|x64
            // OutDir makes this method return false, which skips Save in the calling chain.
            XmlNode cond_dir_win32 = ParseUtils.GetElementByAttributeValue(out_dir_conds, "Condition", "'$(Configuration)|$(Platform)'=='Debug|x64'");
            if(cond_dir_win32 == null)
                return false;
            XmlNode cond_dir_new = new_out_dir.AppendChild(set.template.ImportNode(cond_dir_win32, true));
            cond_dir_new.Attributes.GetNamedItem("Condition").Value = "'$(Configuration)|$(Platform)'=='Debug|ORBIS'";

            set.template.ChildNodes[1].AppendChild(new_out_dir);
            // The first group is now attached to the template, so the Release group is a fresh
            // clone. Clone is deep, so the clone starts with the Debug OutDir already inside.
            new_out_dir = new_out_dir.Clone();

            cond_dir_win32 = ParseUtils.GetElementByAttributeValue(out_dir_conds, "Condition", "'$(Configuration)|$(Platform)'=='Release|x64'");
            if(cond_dir_win32 == null)
                return false;
            cond_dir_new = new_out_dir.AppendChild(set.template.ImportNode(cond_dir_win32, true));
            cond_dir_new.Attributes.GetNamedItem("Condition").Value = "'$(Configuration)|$(Platform)'=='Release|ORBIS'";

            set.template.ChildNodes[1].AppendChild(new_out_dir);

            return true;
        }
        /// <summary>
        /// For each configuration present in the source, copies its whole Link element into the
        /// template, keeps the library directories, filters the dependencies through
        /// Utils.ConvertDeps and adds an OutFile. The copy is appended to the template's matching
        /// ItemDefinitionGroup, next to whatever that group already holds.
        /// </summary>
        private bool LinkLibs(WorkingSet set)
        {
            XmlNode win32_link = null;
            XmlNode win32_additional_deps = null;
            XmlNode win32_additional_dirs = null;
            
            XmlNode ps4_link = null,
                     ps4_additional_deps = null,
                     ps4_additional_dirs = null,
                     ps4_outfile = null;

            if (set.win32_document.debug_properties != null)
            {
                win32_link = ParseUtils.GetNodeByName(set.win32_document.debug_properties.ChildNodes, "Link");
                win32_additional_deps = ParseUtils.GetChildNode(win32_link, "AdditionalDependencies");
                win32_additional_dirs = ParseUtils.GetChildNode(win32_link, "AdditionalLibraryDirectories");
                // The import copies the dependency and directory elements, so the template-side
                // lookups below are non-null whenever the source ones are.
                ps4_link = set.template.ImportNode(win32_link, true);
                ps4_additional_deps = ParseUtils.GetChildNode(ps4_link, "AdditionalDependencies");
                ps4_additional_dirs = ParseUtils.GetChildNode(ps4_link, "AdditionalLibraryDirectories");
                ps4_outfile = ps4_link.AppendChild(set.template.CreateElement("OutFile", set.xmlns));

                if (win32_additional_dirs != null)
                {
                    ps4_additional_dirs.InnerText = win32_additional_dirs.InnerText;
                }
                if (win32_additional_deps != null)
                {
                    ps4_additional_deps.InnerText = Utils.ConvertDeps(win32_additional_deps.InnerText);
                }
                // Both configurations take the text of the first TargetPath element anywhere in
                // the template.
                ps4_outfile.InnerText = set.template.GetElementsByTagName("TargetPath")[0].InnerText;
                set.template.debug_properties.AppendChild(ps4_link);
            }

            if (set.win32_document.release_properties != null)
            {
                win32_link = ParseUtils.GetNodeByName(set.win32_document.release_properties.ChildNodes, "Link");
                win32_additional_deps = ParseUtils.GetChildNode(win32_link, "AdditionalDependencies");
                win32_additional_dirs = ParseUtils.GetChildNode(win32_link, "AdditionalLibraryDirectories");
                ps4_link = set.template.ImportNode(win32_link, true);
                ps4_additional_deps = ParseUtils.GetChildNode(ps4_link, "AdditionalDependencies");
                ps4_additional_dirs = ParseUtils.GetChildNode(ps4_link, "AdditionalLibraryDirectories");
                ps4_outfile = ps4_link.AppendChild(set.template.CreateElement("OutFile", set.xmlns));
                if (win32_additional_dirs != null)
                {
                    ps4_additional_dirs.InnerText = win32_additional_dirs.InnerText;
                }
                if (win32_additional_deps != null)
                {
                    ps4_additional_deps.InnerText = Utils.ConvertDeps(win32_additional_deps.InnerText);
                }
                ps4_outfile.InnerText = set.template.GetElementsByTagName("TargetPath")[0].InnerText;
                set.template.release_properties.AppendChild(ps4_link);
            }

            return true;
        }

        /// <summary>
        /// Drops each define whose lower-cased text contains win32 or windows and rejoins the rest,
        /// each followed by a semicolon. For example,
        /// WIN32;_DEBUG;_WINDOWS;%(PreprocessorDefinitions) becomes
        /// _DEBUG;%(PreprocessorDefinitions); and WIN32_LEAN_AND_MEAN is dropped as well.
        /// </summary>
        private bool SetDefines(XmlNode win32_compile_options, XmlNode template_compile_options, WorkingSet set)
        {

            XmlNode win32Node = ParseUtils.GetNodeByName(win32_compile_options.ChildNodes, "ClCompile");
            XmlNode win32Def = ParseUtils.GetNodeByName(win32Node?.ChildNodes, "PreprocessorDefinitions");
            // ok is true only when the source has both ClCompile and PreprocessorDefinitions.
            bool ok = LogIf(win32Node == null || win32Def == null, "Unable to find compile options or preproseccor definitions node", Verbosity.Warning, new object[] { set.win32_document.BaseURI });
            if(ok)
            {
                string defines = win32Def.InnerText;
                string[] cur_defines = defines.Split(';');
                string ps4_defines = "";
                foreach (string cur_define in cur_defines)
                {
                    if (cur_define.ToLower().Contains("win32") || cur_define.ToLower().Contains("windows"))
                        continue;
                    ps4_defines += cur_define + ";";

                }

                win32Node = ParseUtils.GetNodeByName(template_compile_options.ChildNodes, "ClCompile");
                // The template value is replaced only if its ClCompile already has a
                // PreprocessorDefinitions element; none is created.
                XmlNode ps4Def = win32Node == null ? null : ParseUtils.GetNodeByName(win32Node.ChildNodes, "PreprocessorDefinitions");
                if (ps4Def != null)
                    ps4Def.InnerText = ps4_defines;
            }
            return ok;
        }

        /// <summary>
        /// Writes a user.vcxproj from the user resource beside the project, then overwrites the
        /// source .vcxproj with the template, so a second run starts from the converted file rather
        /// than the original.
        /// </summary>
        private bool Save(WorkingSet set)
        {

            XmlDocument user = new XmlDocument();
            user.LoadXml(Properties.resources.ResourceManager.GetString("user"));

            FileInfo info = new FileInfo(set.project_path);
            user.Save(info.Directory + "\\user.vcxproj");



            set.template.Save(set.project_path);

            return true;
        }

        /// <summary>
        /// Replaces every occurrence of x64 in the solution text with ORBIS. This retargets the
        /// platform entries of the configuration sections and also any other text containing x64,
        /// such as a folder or project name.
        /// </summary>
        private bool ConvertSolution(string solution) {

            StreamReader reader = new StreamReader(solution);
            string file = reader.ReadToEnd();

            // The reader is closed before the writer opens the same file, which StreamWriter
            // truncates on open.
            reader.Close();

            file = file.Replace("x64", "ORBIS");

            using (StreamWriter writer = new StreamWriter(solution))
            {

                writer.Write(file);
                writer.Close();

            }

            return true;
        }
        /// <summary>
        /// Sets ToolsVersion on the template's Project element: VS2015 gives 14.0, VS2017 gives
        /// 15.0 and VS2019 gives 16.0, while Undefined leaves it unchanged.
        /// </summary>
        private void SetToolset(WorkingSet set)
        {
            XmlNodeList res = set.template.GetElementsByTagName("Project");
            // LogIf returns false when its condition holds, so this returns early unless there is
            // exactly one Project element.
            if(!LogIf(res.Count == 0 || res.Count > 1, "Unable to find project node")) {
                return;
            }
            foreach(XmlAttribute attr in res[0].Attributes)
            {
                if(attr.Name == "ToolsVersion")
                {
                    switch(set.vs_version)
                    {
                        case VSVersion.VS2015:
                        attr.Value = "14.0";
                        break;
                        case VSVersion.VS2017:
                        attr.Value = "15.0";
                        break;
                        case VSVersion.VS2019:
                        attr.Value = "16.0";
                        break;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Writes the source x64 OutDir text into the OutDir of the template's own Debug and
        /// Release ORBIS PropertyGroups. Missing groups on either side are skipped, and the method
        /// still returns true.
        /// </summary>
        private bool SetOutputDir(WorkingSet set)
        {
            XmlNodeList win32_out_dirs = set.win32_document.GetElementsByTagName("OutDir");
            XmlNode win32_debug = ParseUtils.GetElementByAttributeValue(win32_out_dirs, "Condition", "'$(Configuration)|$(Platform)'=='Debug|x64'");
            XmlNode win32_release = ParseUtils.GetElementByAttributeValue(win32_out_dirs, "Condition", "'$(Configuration)|$(Platform)'=='Release|x64'");
            XmlNodeList ps4_out_dirs = set.template.GetElementsByTagName("PropertyGroup");
            XmlNode ps4_debug = null, ps4_release = null;
            foreach (XmlNode node in ParseUtils.GetElementsByAttributeValue(ps4_out_dirs, "Condition", "'$(Configuration)|$(Platform)'=='Debug|ORBIS'")) {
                // The group chosen is one whose only attribute is Condition, which passes over
                // groups that also carry another attribute such as Label.
                if(node.Attributes.Count == 1) {
                    ps4_debug = node; 
                    break;
                }
            }
            foreach (XmlNode node in ParseUtils.GetElementsByAttributeValue(ps4_out_dirs, "Condition", "'$(Configuration)|$(Platform)'=='Release|ORBIS'")) {
                if(node.Attributes.Count == 1) {
                    ps4_release = node; 
                    break;
                }
            }
            if(ps4_debug != null && win32_debug != null){
                ParseUtils.GetChildNode(ps4_debug, "OutDir").InnerText = win32_debug.InnerText;
            }
            if(ps4_release != null && win32_release != null){
                ParseUtils.GetChildNode(ps4_release, "OutDir").InnerText = win32_release.InnerText;
            }
            return true;
        }
    }
}
