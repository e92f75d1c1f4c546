/*
 * Loads an MSBuild C++ project, either from a .vcxproj file on disk or from a named string
 * resource, and caches the nodes the generator copies from or writes into. Load always ends with
 * GetProperties, so the cached fields describe whichever content was loaded last, and one instance
 * can be reused across projects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Xml;

namespace ps4_generator
{
    class Document : XmlDocument
    {
        /// <summary>
        /// Only items with an Include attribute are kept, which leaves out the ClCompile settings
        /// nested in ItemDefinitionGroup. CustomBuild steps whose Include names CMakeLists.txt are
        /// dropped too.
        /// </summary>
        public XmlNode[] includes;
        public XmlNode[] compiles;
        public XmlNode[] custom_build_steps;

        /// <summary>
        /// Each field holds the first matching group in document order, or null. The Debug and
        /// Release ItemDefinitionGroups match by a substring test on Condition, and the others
        /// match by exact attribute value.
        /// </summary>
        public XmlNode debug_properties;
        public XmlNode release_properties;
        public XmlNode config_properties;
        public XmlNode debug_configurations;
        public XmlNode release_configurations;

        public override void Load(string filename)
        {
            // Anything that is not an existing .vcxproj path is treated as a resource key, such as
            // the template names the generator passes.
            if(File.Exists(filename) && filename.Contains(".vcxproj"))
            {
                base.Load(filename);
            }
            else
            {
                this.LoadXml(Properties.resources.ResourceManager.GetString(filename));
            }
            GetProperties();
        }
        private bool GetProperties()
        {
            debug_properties        = ParseUtils.GetElementIf(this.GetElementsByTagName("ItemDefinitionGroup"), Utils.cond_debug_comparer);
            release_properties      = ParseUtils.GetElementIf(this.GetElementsByTagName("ItemDefinitionGroup"), Utils.cond_release_comparer);
            config_properties       = ParseUtils.GetElementByAttributeValue(this.GetElementsByTagName("ItemGroup"), "Label", "ProjectConfigurations");
            debug_configurations    = ParseUtils.GetElementByAttributeValue(this.GetElementsByTagName("PropertyGroup"), "Condition", "'$(Configuration)|$(Platform)'=='Debug|ORBIS'");
            release_configurations  = ParseUtils.GetElementByAttributeValue(this.GetElementsByTagName("PropertyGroup"), "Condition", "'$(Configuration)|$(Platform)'=='Release|ORBIS'");
            includes                = ParseUtils.GetElementsIf(this.GetElementsByTagName("ClInclude"), Utils.incl_comparer);
            compiles                = ParseUtils.GetElementsIf(this.GetElementsByTagName("ClCompile"), Utils.incl_comparer);

            var custom_builds = this.GetElementsByTagName("CustomBuild");

            List<XmlNode> kept = new List<XmlNode>();
            foreach(XmlNode n in custom_builds)
            {
                XmlNode res = null;
                if((res = n.Attributes.GetNamedItem("Include")) != null)
                {
                    if(!res.Value.Contains("CMakeLists.txt"))
                        kept.Add(n);
                }

            }
            custom_build_steps = kept.ToArray();


            // Load discards this result, so callers must null-check the cached fields themselves.
            return debug_properties != null && release_properties != null && config_properties != null;
        }
    }
}
