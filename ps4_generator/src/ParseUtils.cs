/*
 * Lookup helpers over XML node lists and child collections, used by the generator to find project
 * elements by tag name, attribute value or predicate. Single-result functions return the first
 * match in document order, or null with a Warning logged through Generator.Log. Multi-result
 * functions return an array that is empty when nothing matches or the arguments are invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ps4_generator {
    class ParseUtils {

        /// <summary>
        /// When recursive is set, the search is pre-order and depth-first: each node is tested
        /// before its children are searched, so a match inside an earlier node wins over a later
        /// sibling with the same name. Without recursive, only the listed nodes themselves are
        /// compared.
        /// </summary>
        public static XmlNode GetNodeByName(XmlNodeList li, string name, bool recursive=false)
        {
            // A null list, such as win32Node?.ChildNodes from SetDefines when ClCompile is
            // missing, is logged and answered with null rather than throwing.
            if(li == null || name.Length == 0) {
                Generator.Log("Invalid argument passed to function ParseUtils.GetNodeByName. Arguments: {0},{1},{2}", Verbosity.Warning, new object[]{li,name,recursive});
                return null;
            }
            foreach (XmlNode node in li)
            {
                if (node.Name == name)
                {
                    return node;
                }
                else {
                    if(!recursive)
                        continue;
                    XmlNode res = GetNodeByName(node.ChildNodes, name, recursive);
                    if (res != null)
                    {
                        return res;
                    }
                }
            }
            // Every recursive level that misses also logs here, so one failed deep search can emit
            // many warnings.
            Generator.Log("Node with name \"{0}\" not found", Verbosity.Warning, new object[] { name });
            return null;
        }

        /// <summary>
        /// Checks direct children only, compared by exact Name, which includes any namespace
        /// prefix.
        /// </summary>
        public static XmlNode GetChildNode(XmlNode parent, string name) {
            if(parent == null || name.Length == 0) {
                Generator.Log("Invalid argument passed to function ParseUtils.GetChildNode. Arguments: {0},{1}", Verbosity.Warning, new object[]{parent,name});
                return null;
            }
            foreach (XmlNode node in parent.ChildNodes) {
                if (node.Name == name)
                {
                    return node;
                }
            }
            Generator.Log("Node with name \"{0}\" not found", Verbosity.Warning, new object[] { name });
            return null;
        }



        /// <summary>
        /// Attribute values are compared with exact, case-sensitive equality, so Condition strings
        /// must match the project text character for character, spacing included. Unlike the
        /// single-result version, a miss is not logged.
        /// </summary>
        public static XmlNode[] GetElementsByAttributeValue(XmlNodeList li, string name, string value)
        {
            if(li == null || name.Length == 0) {
                Generator.Log("Invalid argument passed to function ParseUtils.GetElementsByAttributeValue. Arguments: {0},{1},{2}", Verbosity.Warning, new object[]{li, name, value});
                return new XmlNode[0]; 
            }
            List<XmlNode> res = new List<XmlNode>();
            foreach (XmlNode n in li)
            {
                // Attributes is null for non-element nodes such as text and comments, so those
                // nodes are skipped.
                if(n.Attributes == null)
                    continue;
                XmlNode attr = n.Attributes.GetNamedItem(name);

                if(attr == null)
                    continue;
                if (attr.Value == value)
                {
                    res.Add(n);
                }
            }
            return res.ToArray();
        }
        public static XmlNode GetElementByAttributeValue(XmlNodeList li, string name, string value) 
        {
            if(li == null || name.Length == 0) {
                Generator.Log("Invalid argument passed to function ParseUtils.GetElementByAttributeValue. Arguments: {0},{1},{2}", Verbosity.Warning, new object[]{li, name, value});
                return null;
            }
            foreach (XmlNode n in li)
            {
                if(n.Attributes == null)
                    continue;
                XmlNode attr = n.Attributes.GetNamedItem(name);

                if(attr == null)
                    continue;
                if (attr.Value == value)
                {
                    return n;
                }
            }
            Generator.Log("node with atribute \"{0}={1}\" not found", Verbosity.Warning, new object[] { name, value });
            return null;
        }
        /// <summary>
        /// Returns the first node the predicate accepts. The lists passed in come from
        /// GetElementsByTagName and hold elements only, which the Utils comparers rely on when
        /// reading node.Attributes.
        /// </summary>
        public static XmlNode GetElementIf(XmlNodeList li, Func<XmlNode,bool> comparitor) 
        {
            if(li == null || comparitor == null) {
                Generator.Log("Invalid argument passed to function ParseUtils.GetElementIf. Arguments: {0},{1}", Verbosity.Warning, new object[]{li, comparitor});
            }
            foreach (XmlNode node in li)
            {
                if(comparitor(node)) {
                    return node;
                }
            }
            Generator.Log("node not found", Verbosity.Warning);
            return null;
        }

        public static XmlNode[] GetElementsIf(XmlNodeList li, Func<XmlNode,bool> comparitor)
        {
            if(li == null || comparitor == null) {
                Generator.Log("Invalid argument passed to function ParseUtils.GetElementsIf. zero sized array returned Arguments: {0},{1}.", Verbosity.Warning, new object[]{li, comparitor});
                return new XmlNode[0];
            }
            List<XmlNode> res = new List<XmlNode>();
            foreach(XmlNode node in li)
            {
                if(comparitor(node))
                {
                    res.Add(node);
                }
            }
            return res.ToArray();
        }
    }
}
