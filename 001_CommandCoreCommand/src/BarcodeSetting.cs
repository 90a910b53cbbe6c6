/*
 * Handles a socket request that copies a printer's barcode settings into that printer's conf.xml
 * under the application's data folder. ExecuteCommand reads PrinterIP and the Barcode element
 * straight from the request XML and keeps the printer folder inside the data folder through
 * IsInDataFolder. It calls PrinterSetting.Init when that folder does not exist, then rewrites and
 * saves the config file. Each path ends in one reply through SocketSendBase.Send: a serialized
 * BarcodeSettingResultModel, or the bare exception message if anything throws.
 */
using SafePrinter.Core.Service;
using SafePrinter.Tools;
using SOMS.SocketCore;
using SuperSocket.SocketBase.Command;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CommandCore.Command
{
    public class BarcodeSetting : CommandBase<SOMSSocketSession, SOMSRequestInfo>
    {
        /// <summary>
        /// Resolves both paths to absolute form and requires the printer path to reach strictly
        /// beyond the data folder. An IP of ".." resolves outside the prefix, and an empty IP
        /// resolves to the folder itself, so both are rejected.
        /// </summary>
        private static bool IsInDataFolder(string printerPath, string dataPath)
        {
            string basePath = Path.GetFullPath(dataPath);
            string fullPath = Path.GetFullPath(printerPath);
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        public override void ExecuteCommand(SOMSSocketSession session, SOMSRequestInfo requestInfo)
        {
            try
            {
                BarcodeSettingResultModel result = new BarcodeSettingResultModel();
                // Zero marks failure; it becomes 1 only after the config file has been saved.
                result.result = 0;
                XmlDocument sourceXmlDoc = new XmlDocument();
                sourceXmlDoc.LoadXml(requestInfo.Body);
                string PrinterIP = sourceXmlDoc.SelectSingleNode("/Msg/PrinterIP")?.InnerText;
                // This is null only when the PrinterIP element is absent. An empty element yields
                // "", which the folder check below turns away.
                if (PrinterIP == null)
                {
                    result.msg = "打印机ip不能为空！";
                    LogHelper.Error("打印机ip不能为空:" + requestInfo.Body);
                    requestInfo.ResultMsg = XMLHelper.Serializer(result);
                    SocketSendBase.Send(session, requestInfo);
                    return;
                }
                string dataPath = System.AppDomain.CurrentDomain.BaseDirectory + "data\\";
                string printerPath = dataPath + PrinterIP;
                if (!IsInDataFolder(printerPath, dataPath))
                {
                    result.msg = "打印机ip不合法！";
                    LogHelper.Error("打印机ip不合法:" + requestInfo.Body);
                    requestInfo.ResultMsg = XMLHelper.Serializer(result);
                    SocketSendBase.Send(session, requestInfo);
                    return;
                }
                // Init runs only for a printer that has no folder yet, and always before conf.xml
                // is loaded from that folder.
                if (!Directory.Exists(printerPath))
                {
                    PrinterSetting.Init(PrinterIP);
                }
                string Conf_path = printerPath + "\\conf.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Conf_path);
                XmlNode node = xmlDoc.SelectSingleNode("/configuration/Barcode");
                XmlNode dbType = xmlDoc.SelectSingleNode("/configuration/Local/BarcodeType");
                // Both edits are made in memory and Save runs last. A missing BarcodeType or
                // Barcode node in either document throws before the file on disk is touched.
                dbType.InnerText = "1";
                // Replaces the whole content of the stored Barcode element with the request's
                // Barcode children, so earlier settings are not merged in.
                node.InnerXml = sourceXmlDoc.SelectSingleNode("/Msg/Barcode").InnerXml;
                xmlDoc.Save(Conf_path);
                result.result = 1;
                string msgString = XMLHelper.Serializer(result);
                requestInfo.ResultMsg = msgString;
                SocketSendBase.Send(session, requestInfo);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                // The failure reply carries the raw exception text rather than a serialized result
                // model.
                requestInfo.ResultMsg = ex.Message;
                SocketSendBase.Send(session, requestInfo);
            }         
        }
    }

    /// <summary>
    /// Reply body, serialized under a Msg root; the constructor sets type to BarcodeSettingResult
    /// after the base constructor runs.
    /// </summary>
    [XmlRoot("Msg")]
    public class BarcodeSettingResultModel : MsgBaseModel
    {
        [XmlElement]
        public int result { get; set;}
        [XmlElement]
        public string msg { get; set; }
        public BarcodeSettingResultModel()
            : base()
            {
                this.type = "BarcodeSettingResult";
            }
    }
}
