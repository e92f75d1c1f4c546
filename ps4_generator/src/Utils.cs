/*
 * Predicates and string conversions used while rewriting projects: the comparers pick nodes by
 * their Condition or Include attribute, and the converters map compiler warning switches and
 * library lists to ORBIS-project values.
 */
using System.Xml;

namespace ps4_generator {
    class Utils {

        /// <summary>
        /// Every entry but the last carries its semicolon, so ConvertDeps removes a default library
        /// together with its separator.
        /// </summary>
        static readonly string[] win32_libs = {
            "kernel32.lib;",
            "user32.lib;",
            "gdi32.lib;",
            "winspool.lib;",
            "shell32.lib;",
            "ole32.lib;",
            "oleaut32.lib;",
            "uuid.lib;",
            "comdlg32.lib;",
            "advapi32.lib"
        };

        public static bool cond_release_comparer(XmlNode node)
        {
            XmlNode attr = node.Attributes.GetNamedItem("Condition");
            if(attr == null || attr.Value == null)
                return false;
            // A substring test, so Release|x64 and Release|ORBIS both match; a node without
            // Condition never does.
            return attr.Value.Contains("Release");
        }
        public static bool cond_debug_comparer(XmlNode node)
        {
            XmlNode attr = node.Attributes.GetNamedItem("Condition");
            if(attr == null || attr.Value == null)
                return false;
            return attr.Value.Contains("Debug");
        }
        public static bool incl_comparer(XmlNode node) {
            return node.Attributes.GetNamedItem("Include") != null;
        }

        public static string ConvertWarningLevel(string msvc_warning_level)
        {
            // Numbered levels /W1 to /W4 fall to NormalWarnings; only "/Wall" raises it, and /W0
            // or anything unrecognised turns warnings off.
            switch(msvc_warning_level) {
                case "/W0": return "WarningsOff";
                case "/W1": return "NormalWarnings";
                case "/W2": return "NormalWarnings";
                case "/W3": return "NormalWarnings";
                case "/W4": return "NormalWarnings";
                case "/Wall": return "MoreWarnings";
                case "/w": return "WarningsOff";
            }
            return "WarningsOff";
        }
        /// <summary>
        /// Removal is plain case-sensitive substring replacement. For example,
        /// kernel32.lib;user32.lib;foo.lib;%(AdditionalDependencies) becomes
        /// foo.lib;%(AdditionalDependencies) and then foo.a;%(AdditionalDependencies). A name
        /// ending in one of the listed ones, such as mykernel32.lib;, is cut as well.
        /// </summary>
        public static string ConvertDeps(string win32_deps)
        {
            string new_deps = win32_deps;
            foreach (string s in win32_libs)
            {
                new_deps = new_deps.Replace(s, "");
            }
            return new_deps.Replace(".lib", ".a");
        }
    }

}
