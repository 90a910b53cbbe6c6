/*
 * Clears the barcode settings stored in one printer's conf.xml under the application's data
 * folder. ExecuteCommand deserializes the request into DeleteBarcodeSettingModel, keeps the
 * printer path inside the data folder through IsInDataFolder, empties the Barcode element and
 * saves. It never calls PrinterSetting.Init. For a printer without a folder or config file, Load
 * throws and the reply is the exception message.
 */
using SafePrinter.Core.Service;
using SOMS.SocketCore;
using SuperSocket.SocketBase.Command;
using System;
using System.IO;
using System.Xml;
using SafePrinter.Tools;
using System.Xml.Serialization;

namespace CommandCore.Command
{
    public class DeleteBarcodeSetting : CommandBase<SOMSSocketSession, SOMSRequestInfo>
    {
        /// <summary>
        /// Compares absolute forms of both paths. A path equal to the data folder fails the length
        /// test, and one that resolves elsewhere fails the case-insensitive prefix test.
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
                DeleteBarcodeSettingResultModel result = new DeleteBarcodeSettingResultModel();
                result.result = 0;
                DeleteBarcodeSettingModel barcode_info = XMLHelper.Deserialize<DeleteBarcodeSettingModel>(requestInfo.Body);
                // Null means the body could not be turned into the request model.
                if (barcode_info == null)
                {
                    result.msg = "反序列化失败！";
                    LogHelper.Error("反序列化失败:" + requestInfo.Body);
                    requestInfo.ResultMsg = XMLHelper.Serializer(result);
                    SocketSendBase.Send(session, requestInfo);
                    return;
                }
                string dataPath = System.AppDomain.CurrentDomain.BaseDirectory + "data\\";
                string printerPath = dataPath + barcode_info.PrinterIP;
                if (!IsInDataFolder(printerPath, dataPath))
                {
                    result.msg = "打印机ip不合法！";
                    LogHelper.Error("打印机ip不合法:" + requestInfo.Body);
                    requestInfo.ResultMsg = XMLHelper.Serializer(result);
                    SocketSendBase.Send(session, requestInfo);
                    return;
                }
                string Conf_path = printerPath + "\\conf.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Conf_path);
                XmlNode node = xmlDoc.SelectSingleNode("/configuration/Barcode");
                // Removes all child content but keeps the empty Barcode element, so a later
                // BarcodeSetting still finds the node. Local/BarcodeType is left as it was.
                node.InnerXml = "";
                xmlDoc.Save(Conf_path);
                result.result = 1;
                string msgString = XMLHelper.Serializer(result);
                requestInfo.ResultMsg = msgString;
                SocketSendBase.Send(session, requestInfo);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                // The reply is the exception text itself, not a serialized result model.
                requestInfo.ResultMsg = ex.Message;
                SocketSendBase.Send(session, requestInfo);
               
            }
        }
    }
    /// <summary>
    /// Request shape; only PrinterIP is needed to locate the printer's folder.
    /// </summary>
    [XmlRoot("Msg")]
    public class DeleteBarcodeSettingModel : MsgBaseModel
    {
        public string PrinterIP { get; set; }
    }
    [XmlRoot("Msg")]
    public class DeleteBarcodeSettingResultModel : MsgBaseModel
    {
        [XmlElement]
        public int result { get; set; }
        [XmlElement]
        public string msg { get; set; }
        public DeleteBarcodeSettingResultModel()
            : base()
        {
            this.type = "DeleteBarcodeSettingResult";
        }
    }
}
