/*
 * Gets a named child element, appending a new one when absent; when empty is true, an existing
 * child is replaced by a fresh element.
 */
using System.Xml;

namespace dorvoVel.Core
{
    internal static class ExtensionMethods
    {
        internal static XmlElement GetXmlBranch(this XmlElement root, string name, bool empty)
        {
            var n = root[name];

            if (n != null && !empty)
                return n;

            if (n != null)
                root.RemoveChild(n);

            root.AppendChild(n = root.OwnerDocument.CreateElement(name));

            return n;
        }
    }
}
