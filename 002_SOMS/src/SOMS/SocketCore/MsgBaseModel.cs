/*
 * Maps an XML root element named Msg, exposing only its type attribute, for XML serialization.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SOMS.SocketCore
{
    /// <summary>
    /// 接受的消息体 解析出Msg的type属性
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Msg")]
    public class MsgBaseModel
    {
        [XmlAttribute]
        public string type { get; set; }
    }
}
