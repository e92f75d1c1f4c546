using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace cpg.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCode]
    internal class resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("cpg.Properties.resources", typeof(resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static byte[] encription_key
        {
            get => (byte[])ResourceManager.GetObject("encription_key", resourceCulture);
        }

        internal static byte[] ps4_package
        {
            get => (byte[])ResourceManager.GetObject("ps4_package", resourceCulture);
        }

        internal static byte[] release_package
        {
            get => (byte[])ResourceManager.GetObject("release_package", resourceCulture);
        }

        internal static byte[] template
        {
            get => (byte[])ResourceManager.GetObject("template", resourceCulture);
        }
    }
}
