/*
 * Helpers that run an XPath query against the document and return the first match's text or one of
 * its named attributes, or an empty string when nothing matches.
 */
using System;
using System.Xml;

namespace Velrorix.Web.UI
{
    static class XmlParser
    {
        public static string GetNodeText(XmlDocument xmlDoc, string xPathQuery)
        {
            XmlNode node = xmlDoc.SelectSingleNode(xPathQuery);

            return node != null ? node.InnerText : string.Empty;
        }

        public static string GetNodeAttribute(XmlDocument xmlDoc, string xPathQuery, string attribute)
        {
            XmlNode node = xmlDoc.SelectSingleNode(xPathQuery);

            return node != null ? node.Attributes.GetNamedItem(attribute).InnerText : string.Empty;
        }
    }
}
