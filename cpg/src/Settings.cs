using System.Linq;
using System.Xml;

namespace cpg
{
    // Describes the Source Control Software we can use.
    public enum Scm
    {
        /// <summary>
        /// Disabled means no update runs before generation.
        /// </summary>
        Disabled,
        Perforce
    }
    // a class that will act as settings, this will be used when saving/loading data from settings
    // add your additional data in here
    internal interface ISettings
    {
        /// <summary>
        /// Both return false on failure so loading or saving can report it.
        /// </summary>
        bool ImportFrom(XmlDocument document);
        bool ExportTo(XmlDocument document);
    }
}
