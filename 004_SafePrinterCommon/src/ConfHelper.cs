using System;
using System.Xml;

namespace SafePrinter.Common
{
    public static class ConfHelper
    {
        /// <summary>
        /// The text of the node at xpath in the program's conf.xml, or defaultValue when the node
        /// or the file is missing.
        /// </summary>
        public static string GetConfValue(string xpath, string defaultValue)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(SPSettings.DefaultConfPath());
                XmlNode xmlNode = xmlDoc.SelectSingleNode(xpath);
                return xmlNode == null ? defaultValue : xmlNode.InnerText;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
