/*
 * Reads, edits and converts XML with System.Xml and XmlSerializer. Message strings are checked for
 * the type attribute on their Msg root, and files can gain a new child element under a parent
 * chosen by XPath. The deserialize overloads funnel into the Type-based versions; for string input
 * these strip NUL characters, log failures through LogHelper and turn them into null or default,
 * while the stream overload lets exceptions propagate. Serializer writes compact UTF-8 XML with no
 * declaration or namespace attributes.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;

namespace SafePrinter.Tools
{
    public static class XMLHelper
    {
        /// <summary>
        /// 获取信息类别
        /// </summary>
        /// <param name="msgBody"></param>
        /// <returns></returns>
        public static string GetMsgType(string msgBody)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities named
                // in the text.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(msgBody);
                // The path matches only a root element named Msg. If it is absent or has no type
                // attribute, the member access throws and the catch returns null.
                XmlNode xn = xdoc.SelectSingleNode("Msg");

                return xn.Attributes["type"].Value;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// XML文件插入数据
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="fatherxPath"></param>
        /// <param name="newNodeName"></param>
        /// <param name="nodeXmlValue"></param>
        /// <returns></returns>
        public static bool Insert(string xmlFile, string fatherxPath, string newNodeName, string nodeXmlValue)
        {
            //加载XML文件
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // Nothing here is caught: a missing file, malformed XML, an XPath that matches no node
            // or invalid markup all throw, so true is only returned on success.
            xmlDoc.Load(xmlFile);

            //查找当前结点
            XmlNode xn = xmlDoc.SelectSingleNode(fatherxPath);

            //创建新的结点
            XmlElement xe = xmlDoc.CreateElement(newNodeName);
            // InnerXml parses the value as markup, so it must be a well-formed fragment: a bare <
            // or & throws, and tags inside it become real child elements.
            xe.InnerXml = nodeXmlValue;

            //添加新节点
            xn.AppendChild(xe);

            // The whole document is rewritten to the same path.
            xmlDoc.Save(xmlFile);

            return true;
        }

        /// <summary>
        /// 更新xml文件指定路径的值（未实现，始终返回false）
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="fatherNode"></param>
        /// <param name="newNode"></param>
        /// <returns></returns>
        public static bool Update(string xmlFile, string fatherNode, string newNode)
        {
            return false;
        }

        /// <summary>
        /// 删除xml文件指定节点（未实现，始终返回false）
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="fatherNode"></param>
        /// <param name="newNode"></param>
        /// <returns></returns>
        public static bool Delete(string xmlFile, string fatherNode, string newNode)
        {
            return false;
        }

        /// <summary>
        /// 反序列化对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string xml)
        {
            return (T)Deserialize(typeof(T), xml);
        }

        public static T Deserialize<T>(Stream stream)
        {
            return (T)Deserialize(typeof(T), stream);

        }

        public static T DeserializeFromFile<T>(string filePath)
        {
            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    StreamReader sr = new StreamReader(fs);
                    string buf = sr.ReadToEnd();

                    return (T)Deserialize(typeof(T), buf);
                }
            }
            catch (Exception ex)
            {
                // An open or read failure, or a failed cast, is logged with the path and yields
                // default(T); parse errors were already turned into null inside Deserialize.
                LogHelper.Error("XML文件反序列化失败：" + filePath + " " + ex.Message);
                return default(T);
            }

        }

        public static object Deserialize(Type type, string xml)
        {
            try
            {
                // NUL characters are invalid in XML and whitespace before a declaration is
                // rejected, so both are removed before parsing.
                xml = xml.Replace("\0", "").Trim();
                using (StringReader sr = new StringReader(xml))
                {
                    XmlSerializer xmldes = new XmlSerializer(type);
                    return xmldes.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                // The cleaned input and the exception are logged, and null is returned instead of
                // throwing.
                LogHelper.Error("XML  Deserialize 失败：" + xml);
                LogHelper.Error(ex);
                return null;
            }
        }

        public static object Deserialize(Type type, Stream stream)
        {
            // Unlike the string overload, parse errors here propagate to the caller.
            XmlSerializer xmldes = new XmlSerializer(type);
            return xmldes.Deserialize(stream);
        }

        /// <summary>
        /// 序列化当前对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string Serializer<T>(T obj)
        {
            return Serializer(typeof(T), obj);
        }

        /// <summary>
        /// 序列化当前对象
        /// </summary>
        /// <param name="type">对象类型</param>
        /// <param name="obj">对象</param>
        /// <returns>序列化后的XML字符串</returns>
        public static string Serializer(Type type, object obj)
        {
            MemoryStream stream = new MemoryStream();

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from adding
            // xmlns:xsi and xmlns:xsd to the root.
            ns.Add("", "");

            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Encoding = Encoding.GetEncoding("utf-8");
            setting.Indent = false;
            setting.OmitXmlDeclaration = true;
            setting.NewLineHandling = NewLineHandling.None;

            XmlSerializer xmlSerializer = new XmlSerializer(type);

            try
            {
                // Disposing the writer flushes it, so the stream holds the whole document before
                // it is read below.
                using (XmlWriter writer = XmlWriter.Create(stream, setting))
                {
                    xmlSerializer.Serialize(writer, obj, ns);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);

                // A serialization failure is logged and returns null.
                return null;
            }

            // The encoding from GetEncoding writes a UTF-8 byte-order mark first, which GetString
            // keeps as a character. The regex drops one leading character that is not <, removing
            // it.
            string result = Encoding.UTF8.GetString(stream.ToArray());
            result = System.Text.RegularExpressions.Regex.Replace(result, "^[^<]", "");

            return result;
        }

    }
}
