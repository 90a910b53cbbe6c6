using System;
using System.IO;
using System.Threading;
using log4net.Config;
using SafePrinter.Client.Models;
using SafePrinter.Client.Services;
using SafePrinter.Common;
using SafePrinter.Tools;
using SocketCore;

namespace SafePrinter.Client
{
    public static class Program
    {
        /// <summary>
        /// PrinterPortServer's spool folder, C:\Users\Public\JalsatorTemp, written with '/' so that
        /// directory calls find it under Mono as well.
        /// </summary>
        public const string SpoolFolder = "C:/Users/Public/JalsatorTemp";

        public static void Main(string[] args)
        {
            XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "config/log4net.config"));
            Directory.CreateDirectory(SpoolFolder);
            Directory.CreateDirectory(SPSettings.DataFolderPath());
            new JalsatorSocketServer().Start();
            new PrinterPortServer().Start();
            new Thread(PrinterAPI.PrinterConnection) { IsBackground = true }.Start();

            FileSystemWatcher watcher = new FileSystemWatcher(Path.GetFullPath(SpoolFolder), "*.pcl.xml");
            // Waits a second so that the writer has finished the XML before the job reads it.
            watcher.Created += (sender, e) =>
            {
                Thread.Sleep(1000);
                StartJob(e.FullPath);
            };
            watcher.EnableRaisingEvents = true;
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs the job of one spool XML (&lt;name&gt;.pcl.xml) on its own thread: parse and stamp,
        /// send to the printer, then poll until it ends.
        /// </summary>
        public static Thread StartJob(string jobXmlFilePath)
        {
            Thread thread = new Thread(() =>
            {
                PrintJobModel job = new PrintJobModel { JobXmlFilePath = jobXmlFilePath, GUID = Guid.NewGuid(), CreateTime = DateTime.Now };
                JobDataHandler handler = new JobDataHandler(job);
                handler.JobDataChange += model => LogHelper.Info(string.Format("作业状态：{0} {1} {2}", model.JobName, model.JobProcessState, model.JobResultInfo));
                handler.JobFileDataTask();
                if (handler.printJobModel.JobProcessState == JobProcessState.JobDataReady)
                {
                    handler.SendFileToPrinter();
                }
                if (handler.printJobModel.JobProcessState == JobProcessState.SendOK)
                {
                    handler.JobQuery();
                }
            });
            thread.Start();
            return thread;
        }
    }
}
