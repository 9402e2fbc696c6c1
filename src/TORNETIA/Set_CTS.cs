using System.Xml;

namespace TORNETIA
{
    /// <summary>
    /// Helpers for reading the printer definition XML.
    /// </summary>
    public class Set_CTS
    {
        /// <summary>
        /// Returns the attribute of the first node found by xpath, or "" when the node or the
        /// attribute is missing, so callers can always read Length.
        /// </summary>
        public static string GetAttributeValue(XmlDocument xDoc, string xpath, string attribute)
        {
            XmlElement node = xDoc.SelectSingleNode(xpath) as XmlElement;
            if (node == null || !node.HasAttribute(attribute))
            {
                return "";
            }
            return node.GetAttribute(attribute);
        }

        /// <summary>
        /// Decimal text to int; text that is not a number gives 0.
        /// </summary>
        public static int ConvStrToInt(string str)
        {
            int value;
            if (!int.TryParse(str, out value))
            {
                return 0;
            }
            return value;
        }
    }
}
