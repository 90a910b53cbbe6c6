/*
 * Stores database connection settings for one printer in its conf.xml under the application's data
 * folder. ExecuteCommand deserializes the request into DBSettingModel and keeps PrinterIP inside
 * the data folder through IsInDataFolder. It initializes the printer's folder through
 * PrinterSetting.Init when that folder is absent, then writes ServerIP, DBType and DBEnable and
 * saves. Each path sends one reply: a serialized DBSettingResultModel, or the exception message if
 * anything throws.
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
    public class DBSetting : CommandBase<SOMSSocketSession, SOMSRequestInfo>
    {
        /// <summary>
        /// Returns true only when the resolved printer path starts with the resolved data folder,
        /// compared case-insensitively, and is longer. An IP such as "..\\x" climbs out of the
        /// folder and fails, and an empty IP equals the folder and also fails.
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
                DBSettingResultModel result = new DBSettingResultModel();
                result.result = 0;
                DBSettingModel db_info = XMLHelper.Deserialize<DBSettingModel>(requestInfo.Body);
                // A null result from the helper is treated as a failed parse of the request body.
                if (db_info == null)
                {
                    result.msg = "反序列化失败！";
                    LogHelper.Error("反序列化失败:" + requestInfo.Body);
                    requestInfo.ResultMsg = XMLHelper.Serializer(result);
                    SocketSendBase.Send(session, requestInfo);
                    return;
                }
                string dataPath = System.AppDomain.CurrentDomain.BaseDirectory + "data\\";
                string printerPath = dataPath + db_info.PrinterIP;
                if (!IsInDataFolder(printerPath, dataPath))
                {
                    result.msg = "打印机ip不合法！";
                    LogHelper.Error("打印机ip不合法:" + requestInfo.Body);
                    requestInfo.ResultMsg = XMLHelper.Serializer(result);
                    SocketSendBase.Send(session, requestInfo);
                    return;
                }
                 // Init runs only when the printer has no folder yet, and always before conf.xml
                 // is read from it.
                 if (!Directory.Exists(printerPath))
                {
                    PrinterSetting.Init(db_info.PrinterIP);
                }
                string Conf_path = printerPath + "\\conf.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Conf_path);
                XmlNode serverIP = xmlDoc.SelectSingleNode("/configuration/DB/ServerIP");               
                serverIP.InnerText = db_info.ServerIP;
                XmlNode dbType = xmlDoc.SelectSingleNode("/configuration/DB/DBType");
                // DBType is forced to 1 whatever the request says, while DeleteDBSetting writes 0
                // here.
                dbType.InnerText = "1";
                XmlNode dbEnable = xmlDoc.SelectSingleNode("/configuration/DB/DBEnable");
                // DBEnable is copied as the raw request string, with no check of its value.
                dbEnable.InnerText = db_info.DBEnable;
                // A missing DB child makes SelectSingleNode return null and the following
                // assignment throw. The file is therefore saved only once all three nodes have
                // been found.
                xmlDoc.Save(Conf_path);
                result.result = 1;
                string msgString = XMLHelper.Serializer(result);
                requestInfo.ResultMsg = msgString;
                SocketSendBase.Send(session, requestInfo);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                // Sends the raw exception text instead of a serialized DBSettingResultModel.
                requestInfo.ResultMsg = ex.Message;
                SocketSendBase.Send(session, requestInfo);
            }            
        }
    }
    /// <summary>
    /// Request shape. Under the Msg root, the PrinterIP, DBEnable and ServerIP elements map onto
    /// these properties.
    /// </summary>
    [XmlRoot("Msg")]
    public class DBSettingModel : MsgBaseModel
    {
        public string PrinterIP { get; set; }
        public string DBEnable { get; set; }
        public string ServerIP { get; set; }            
    }
    /// <summary>
    /// Reply body with result 0 or 1 and an optional message; the type tag is fixed to
    /// DBSettingResult.
    /// </summary>
    [XmlRoot("Msg")]
    public class DBSettingResultModel:MsgBaseModel
    {
        [XmlElement]
        public int result { get; set;}
        [XmlElement]
        public string msg { get; set; }
        public DBSettingResultModel()
            : base()
            {
                this.type = "DBSettingResult";
            }
    }
}
