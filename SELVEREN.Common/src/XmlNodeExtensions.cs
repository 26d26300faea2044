/*
 * Reads one attribute of an XML node by name, returning null when the node has no attribute
 * collection or no such attribute.
 */
using System.Linq;
using System.Xml;

namespace SELVEREN.Common
{
    public static class XmlNodeExtensions
    {
        public static string GetAttributeValueOrNull(this XmlNode node, string attributeName)
        {
            // Attributes is null for nodes that are not elements, such as text nodes.
            var attributeCollection = node.Attributes;
            if (attributeCollection == null)
            {
                return null;
            }

            // Matches on the qualified Name, case-sensitively, so a prefixed attribute must be
            // requested with its prefix.
            var attributeNode = attributeCollection.OfType<XmlAttribute>().FirstOrDefault(a => a.Name == attributeName);
            return attributeNode?.InnerText;
        }
    }
}
