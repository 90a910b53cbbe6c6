/*
 * Root Strategies element, with each Strategy written as a repeated Strategy child and no wrapper
 * element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace SafePrinter.NetTool.Models
{
    [XmlRoot(ElementName = "Strategies")]
    public class StrategiesModel
    {
        [XmlElement("Strategy")]
        public List<Strategy> Strategies { get; set; }
    }
}
