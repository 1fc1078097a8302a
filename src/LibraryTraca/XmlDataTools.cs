using System.IO;
using System.Xml;

namespace Jalberex.Ihmp.LibraryTraca
{
    /// <summary>
    /// A missing item never throws: it goes to strWr with an empty result, so one load reports
    /// every gap.
    /// </summary>
    public static class XmlDataTools
    {
        /// <summary>
        /// Value of the attribute Name of the node, "" and a line in strWr when it is missing
        /// </summary>
        public static string ReadAttributeTextValue(XmlNode curNode, string Name, StringWriter strWr)
        {
            // Attributes is null on nodes that are not elements, so curNode must be an element.
            XmlAttribute attribute = curNode.Attributes[Name];
            if (attribute != null)
                return attribute.Value;

            strWr.WriteLine("Attribute " + Name + " missing in node " + curNode.Name);
            return "";
        }

        /// <summary>
        /// Inner text of the child element Name of the node, "" and a line in strWr when it is missing
        /// </summary>
        public static string ReadNodeTextValue(XmlNode curNode, string Name, StringWriter strWr)
        {
            // Only the first child element with this name is read.
            XmlElement element = curNode[Name];
            if (element != null)
                return element.InnerText;

            strWr.WriteLine("Node " + Name + " missing in node " + curNode.Name);
            return "";
        }
    }
}
