/*
 * Describes one strategy for XML: Type as an attribute, AuthType as an element, and white and
 * black lists that each hold User, IP, IPMAC and Card.
 */
using System.Xml;
using System.Xml.Serialization;
using System;
namespace SafePrinter.NetTool.Models
{
    [Serializable]
    public class Strategy
    {
        [XmlAttribute]
        public string Type { get; set; }
        [XmlElement()]
        public string AuthType { get; set; }
        [XmlElement()]
        public StrategyInfo WhiteList { get; set; }
        [XmlElement()]
        public StrategyInfo BlackList { get; set; }
    }

    public class StrategyInfo 
    {
        [XmlElement()]
        public string User { get; set; }
        [XmlElement()]
        public string IP { get; set; }
        /// <summary>
        /// XmlSerializer still writes this public property as an element named IPMAC, even without
        /// an attribute.
        /// </summary>
        public string IPMAC { get; set; }
        [XmlElement()]
        public string Card { get; set; }
    }
}
