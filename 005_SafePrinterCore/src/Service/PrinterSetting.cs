/*
 * Sets up and discovers local print queues for LSP-30 printers, keyed by the printer's IP, which
 * also serves as the queue name and port name. Init does a full install: it restarts the Spooler
 * service, writes a per-IP conf.xml into a data folder and copies the database file in. It then
 * registers the port, installs the queue through printui and adds the IP to an INI list.
 * CreateConfigFile and CreateDatabase each create one per-IP file only when it is missing, and
 * GetPrinterList calls both for every matching queue it finds.
 */
using SafePrinter.Common;
using SafePrinter.Core.Models;
using SafePrinter.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

namespace SafePrinter.Core.Service
{
    public static class PrinterSetting
    {
        /// <summary>
        /// 初始化本地
        /// </summary>
        /// <param name="printerIp"></param>
        public static void Init(string printerIp)
        {
            // Every exception in the steps below is caught and only logged, so Init returns
            // normally either way, and the steps after a failing one do not run.
            try
            {
                using ServiceController service = new ServiceController("Spooler");
                TimeSpan timeout = TimeSpan.FromMilliseconds(20000);
                if (service != null)
                {

                    // Stop is attempted only when the service reports it can be stopped, and Start
                    // runs only if the status is then Stopped, so a running service that cannot
                    // stop is left as it is. Each wait is capped at the 20 second timeout and
                    // throws if that status is not reached.
                    if (service.CanStop)
                    {
                        LogHelper.Info("停止DomasClientService服务");
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        //停止了才可以启动
                        LogHelper.Info("启动DomasClientService服务");
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }
                }


                string dirPath = Path.Combine(SPSettings.DataFolderPath(), printerIp);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                string path = SPSettings.DefaultConfPath();
                XmlDocument xml = new XmlDocument();
                xml.Load(path);

                // Secs is read from under Local in the default file but written directly under
                // configuration, where PrinterConfXmlModel expects it. If any of these three nodes
                // is missing, SelectSingleNode gives null and the InnerXml access below throws.
                XmlNode secsNode = xml.SelectSingleNode("/configuration/Local/Secs");
                XmlNode BarcodeNode = xml.SelectSingleNode("/configuration/Barcode");
                XmlNode DBNode = xml.SelectSingleNode("/configuration/DB");
                string xmlCont = "<configuration>";

                xmlCont += "<Local><BarcodeType>0</BarcodeType></Local>";
                xmlCont += "<Secs>" + secsNode.InnerXml + "</Secs>";
                xmlCont += "<Barcode>" + BarcodeNode.InnerXml + "</Barcode>";
                // The folder is put in by inserting it before the closing LocalPath tag, so
                // <LocalPath></LocalPath> becomes <LocalPath>folder</LocalPath>. Existing text
                // stays in front of the folder, and a self-closing <LocalPath/> has no closing tag
                // and is left unchanged.
                xmlCont += "<DB>" + DBNode.InnerXml.Replace("</LocalPath>", dirPath + "</LocalPath>") + "</DB>";

                xmlCont += "</configuration>";

                XmlDocument newConf = new XmlDocument();
                newConf.InnerXml = xmlCont;
                // Unlike CreateConfigFile, Init always overwrites an existing conf.xml.
                newConf.Save(dirPath + "\\conf.xml");


                // An existing database is kept, so rerunning Init for the same IP goes on to the
                // later steps.
                CreateDatabase(printerIp);

                //执行注册表
                RegeditHelper.AddJalsatorPort(printerIp);

                //给个时间让注册表生效
                Thread.Sleep(3000);

                // This is the driver INF under the application folder. The printui call installs a
                // queue named after the IP on port printerIp with the model LSP-30 Printer; /u
                // reuses an installed driver and /z turns off automatic sharing.
                string inf = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName + "\\jalsatorDriver\\Inf Install\\LSP30.inf";


                string printerName = printerIp;
                String strArgs = "printui.dll,PrintUIEntry /u /if /b \"" + printerName + "\" /f \"" + inf + "\" /r \"" + printerIp + "\" /m \"LSP-30 Printer\" /z ";
                String strCmd = "rundll32 " + strArgs;
                LogHelper.Info(strCmd);

                Process proc = new Process();
                proc.StartInfo.FileName = "rundll32.exe";
                proc.StartInfo.Arguments = strArgs;
                proc.StartInfo.RedirectStandardError = false;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                // Waits for rundll32 to exit; the exit code is not read here.
                proc.WaitForExit();
                proc.Close();


                string Filename_ini = AppDomain.CurrentDomain.BaseDirectory + "DALVELIAClientMain.ini";

                string monitorPort = INIOperationClass.INIGetStringValue(Filename_ini, "MonitorConfig", "PrinterPort", "");

                if (!monitorPort.Contains(";" + printerIp + ";"))
                {

                    INIOperationClass.INIWriteValue(Filename_ini, "MonitorConfig", "PrinterPort", monitorPort + ";" + printerIp + ";");
                    //执行服务注册
                    ProcessStartInfo processSettings = new ProcessStartInfo("r.exe", "DalveliaClientService");
                    processSettings.UseShellExecute = false;
                    processSettings.RedirectStandardError = true;
                    processSettings.RedirectStandardOutput = true;
                    processSettings.CreateNoWindow = true;
                    processSettings.WindowStyle = ProcessWindowStyle.Hidden;
                    Process helpProcess = Process.Start(processSettings);
                    // ReadToEnd returns only when the process closes its output, so this blocks
                    // until r.exe is done writing.
                    helpProcess.StandardOutput.ReadToEnd();
                    helpProcess.Close();
                }



                LogHelper.Info("PrinterSetting init完成");
            }
            catch (Exception ex)
            {
                LogHelper.Error("PrinterSetting init失败" + ex.Message);
                LogHelper.Error(ex);
            }
        }

        public static void Delete(string printerIp)
        {

        }

        /// <summary>
        /// True when the per-IP data folder exists; it does not check that conf.xml or the database
        /// file is inside.
        /// </summary>
        public static bool CheckPrinterDir(string printerIp)
        {
            var dir = Path.Combine(SPSettings.DataFolderPath(), printerIp);
            return Directory.Exists(dir);
        }

        /// <summary>
        /// Idempotent: it does nothing when the database file already exists, so it never throws
        /// on a second run.
        /// </summary>
        public static void CreateDatabase(string printerIp)
        {
            var dir = Path.Combine(SPSettings.DataFolderPath(), printerIp);
            var path = Path.Combine(dir, "lanxumdb.dll");
            if (File.Exists(path)) return;
            Directory.CreateDirectory(dir);
            // Copies the template database from the default config folder; File.Copy does not
            // overwrite, and it is reached only after the existence check.
            File.Copy(Path.Combine(SPSettings.DefaultConfFolder(), "lanxumdb.dll"), path);
        }

        public static void CreateConfigFile(string printerIp)
        {
            var dir = Path.Combine(SPSettings.DataFolderPath(), printerIp);
            var configFilePath = Path.Combine(dir, "conf.xml");
            // An existing conf.xml is kept, so edits to it survive repeated GetPrinterList calls;
            // CreateDirectory does nothing if the folder already exists.
            if (File.Exists(configFilePath)) return;
            Directory.CreateDirectory(dir);

            string path = SPSettings.DefaultConfPath();
            XmlDocument xml = new XmlDocument();
            xml.Load(path);

            // The content is built the same way as in Init, with dir as the folder path. There is
            // no catch here, so a missing node throws a NullReferenceException that reaches the
            // caller.
            XmlNode secsNode = xml.SelectSingleNode("/configuration/Local/Secs");
            XmlNode BarcodeNode = xml.SelectSingleNode("/configuration/Barcode");
            XmlNode DBNode = xml.SelectSingleNode("/configuration/DB");
            string xmlCont = "<configuration>";

            xmlCont += "<Local><BarcodeType>0</BarcodeType></Local>";
            xmlCont += "<Secs>" + secsNode.InnerXml + "</Secs>";
            xmlCont += "<Barcode>" + BarcodeNode.InnerXml + "</Barcode>";
            xmlCont += "<DB>" + DBNode.InnerXml.Replace("</LocalPath>", dir + "</LocalPath>") + "</DB>";

            xmlCont += "</configuration>";

            XmlDocument newConf = new XmlDocument();
            newConf.InnerXml = xmlCont;
            newConf.Save(configFilePath);
        }

        /// <summary>
        /// 获取打印机列表
        /// </summary>
        /// <returns></returns>
        public static List<PrinterInfo> GetPrinterList()
        {
            List<PrinterInfo> list = new List<PrinterInfo>();

            using LocalPrintServer ps = new LocalPrintServer();
            using PrintQueueCollection pqCollection = ps.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local });

            foreach (PrintQueue printQueue in pqCollection)
            {
                // Keeps queues whose driver name contains LSP-30 and whose port name does not
                // start with USB. The comparison is in upper case, so usb001 is also excluded. The
                // port name is taken as the IP, matching the /r argument that Init passes to
                // printui.
                if (printQueue.QueueDriver.Name.Contains("LSP-30") && !printQueue.QueuePort.Name.ToUpper().StartsWith("USB"))
                {

                    PrinterInfo pi = new PrinterInfo()
                    {
                        PrinterName = printQueue.Name,
                        PrinterIP = printQueue.QueuePort.Name
                    };
                    list.Add(pi);
                    // Listing also provisions: each matching printer gets conf.xml and the
                    // database file if they are missing. An exception there stops the enumeration
                    // and goes to the caller.
                    CreateConfigFile(pi.PrinterIP);
                    CreateDatabase(pi.PrinterIP);
                }
                // Every queue is disposed whether or not it matched; PrinterInfo copies only two
                // strings, so nothing refers to the queue afterwards.
                printQueue.Dispose();
            }

            return list;
        }

    }
}
