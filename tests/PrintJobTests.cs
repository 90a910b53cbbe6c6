using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SafePrinter.Client;
using SafePrinter.Client.Models;
using SafePrinter.Client.Services;
using SafePrinter.Core.Models;
using SafePrinter.NetTool.Domain;
using Xunit;

namespace Tests
{
    public class PrintJobTests
    {
        /// <summary>
        /// Code page 28591 is ISO-8859-1, which maps each byte to the char of the same value, so
        /// PCL escape bytes survive being written and read back through it.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public PrintJobTests()
        {
            // Start has an empty body; calling it only makes sure the static constructor of
            // Servers has run.
            Servers.Start();
            Servers.NewPrinter(Servers.Printer);
        }

        /// <summary>
        /// Writes a spool job (its PCL and job XML) and runs it as the program does.
        /// </summary>
        private static void RunSpoolJob(string id, string jobXml, string pcl)
        {
            File.WriteAllBytes(Path.Combine(Servers.SpoolFolder, id + ".pcl"), Latin1.GetBytes(pcl));
            string xmlPath = Path.Combine(Servers.SpoolFolder, id + ".pcl.xml");
            File.WriteAllText(xmlPath, jobXml);
            // StartJob gives a thread; the test waits up to two minutes for the job to finish and
            // fails if it has not.
            Assert.True(Program.StartJob(xmlPath).Join(120000));
        }

        /// <summary>
        /// The states, with their result info, that the program logged for a job name.
        /// </summary>
        private static string[] States(string jobName)
        {
            // Keeps what follows the message's first space, which is the state and its result
            // info. With an empty name, only messages logged with no job name match.
            return Servers.Logged("作业状态：" + jobName + " ").Select(m => m.Substring(m.IndexOf(' ') + 1).Trim()).ToArray();
        }

        private static string JobXml(string id, string portName, string fileName = null)
        {
            // The tests expect the job to be logged under the file part of FileName, such as
            // stamped.doc.
            return "<Attribute><CJobID>7</CJobID><PortName>" + portName + "</PortName><FileName>" + (fileName ?? @"C:\docs\" + id + ".doc")
                + "</FileName><Pages>1</Pages><Copies>1</Copies><ProcessedFileName>" + id + ".pcl</ProcessedFileName></Attribute>";
        }

        [Fact]
        public void ASpoolJobIsStampedSentAndEndsInPrintOK()
        {
            // ESC E resets the printer and ESC &l2X sets two copies; the two form feeds end two
            // pages.
            string pcl = "\x1B" + "E\x1B&l2XPage one\fPage two\f\x1B" + "E";
            RunSpoolJob("stamped", JobXml("stamped", Servers.Printer), pcl);
            Assert.Equal(new[] { "JobDataEventset", "JobDataReady", "SendOK", "PrintOK 开始输出" }, States("stamped.doc"));
            Assert.Contains(" \"user-007-001-001\" \"user-007-001-001\" ", Servers.Logged("产生条码：").First());

            string printed = Latin1.GetString(File.ReadAllBytes(Path.Combine(Servers.PrinterJobs, "stamped.pcl")));
            // The stamp is expected on page one before its form feed, starting with a
            // cursor-position escape (ESC *p). Four raster-graphics starts (ESC *r1A) are expected
            // across the file.
            Assert.StartsWith("\x1B" + "E\x1B&l2XPage one\x1B*p", printed);
            Assert.Equal(4, printed.Split(new[] { "\x1B*r1A" }, StringSplitOptions.None).Length - 1);
            Assert.Empty(Directory.GetFiles(Servers.SpoolFolder, "stamped.*"));
        }

        [Fact]
        public void TheTestPageIsSentAsItIs()
        {
            string pcl = "\x1B" + "Etest page\f";
            RunSpoolJob("testpage", JobXml("testpage", Servers.Printer, "测试页"), pcl);
            // A job whose FileName is 测试页 is expected to skip JobDataEventset and reach the
            // printer byte for byte.
            Assert.Equal(new[] { "JobDataReady", "SendOK", "PrintOK 开始输出" }, States("测试页"));
            Assert.Equal(pcl, File.ReadAllText(Path.Combine(Servers.PrinterJobs, "testpage.pcl"), Latin1));
        }

        [Fact]
        public void BrokenSpoolJobsEndInJobDataError()
        {
            RunSpoolJob("unreadable", "<Attribute>", "x");
            Assert.Equal("JobDataError 打印信息不正确，无法打印", States("").Last());
            RunSpoolJob("noip", JobXml("noip", "printer-a"), "x");
            Assert.Equal("JobDataError 打印机信息不正确，无法打印", States("").Last());
            RunSpoolJob("noconf", JobXml("noconf", "127.0.0.99"), "x");
            Assert.Equal(new[] { "JobDataError 打印机配置信息错误，无法打印" }, States("noconf.doc"));
        }

        private static PrintJobModel Job(string jobID, string printer)
        {
            string path = Path.Combine(Servers.SpoolFolder, jobID + ".pcl");
            File.WriteAllText(path, "\x1B" + "E" + jobID + "\f");
            return new PrintJobModel { JobPclFilePath = path, Encryption = "none", PCLXmlInfo = new PCLXmlInfoModel { JobID = jobID, PortName = printer } };
        }

        [Fact]
        public void PrinterApiFollowsAJobOnThePrinter()
        {
            Assert.Equal(JobProcessState.SendOK, PrinterAPI.SendJobData(Job("api", Servers.Printer)).JobProcessState);
            Assert.Equal("\x1B" + "Eapi\f", File.ReadAllText(Path.Combine(Servers.PrinterJobs, "api.pcl")));
            Assert.Equal(JobStatus.Completed, PrinterAPI.GetJobStates("api", Servers.Printer).JobStatus);
            Assert.True(PrinterAPI.CancelJob("api", Servers.Printer));
            Assert.Equal(JobStatus.Cancelled, PrinterAPI.GetJobStates("api", Servers.Printer).JobStatus);
            PrinterAPI.RemoveJobStatus("api", Servers.Printer);
            PrinterAPI.RemoveJobStatus("api", Servers.Printer);
            // The two calls together are expected to log four deletion messages for this job and
            // printer; the second call, on a status already removed, does not throw.
            Assert.Equal(4, Servers.Logged("开始删除作业日志：").Count(m => m.EndsWith(" api " + Servers.Printer)));
            JobStatusModel unknown = PrinterAPI.GetJobStates("api", Servers.Printer);
            // Once its status is removed, the job reads as Failed with a printer error and can no
            // longer be cancelled.
            Assert.Equal(JobStatus.Failed, unknown.JobStatus);
            Assert.Equal("打印机错误", unknown.ReadableStatus);
            Assert.False(PrinterAPI.CancelJob("api", Servers.Printer));
        }

        [Fact]
        public void SendJobDataReportsThePrintersRefusal()
        {
            PrintJobModel job = PrinterAPI.SendJobData(Job("refused", Servers.Printer));
            Assert.Equal(JobProcessState.SendOK, job.JobProcessState);
            job.PCLXmlInfo.JobID = null;
            job = PrinterAPI.SendJobData(job);
            Assert.Equal(JobProcessState.SendError, job.JobProcessState);
            Assert.Equal("打印机接收失败", job.JobResultInfo);
        }

        [Fact]
        public void AJobThatCannotBeEncryptedEndsInSendError()
        {
            PrintJobModel job = Job("unencrypted", Servers.Printer);
            // With its PCL file gone the aesecb encryption cannot run, and the handler is expected
            // to raise one change only, straight to SendError.
            File.Delete(job.JobPclFilePath);
            job.JobXmlFilePath = job.JobPclFilePath + ".xml";
            job.Encryption = "aesecb";
            job.JobProcessState = JobProcessState.JobDataReady;
            JobDataHandler handler = new JobDataHandler(job);
            List<string> states = new List<string>();
            handler.JobDataChange += model => states.Add(model.JobProcessState + " " + model.JobResultInfo);
            handler.SendFileToPrinter();
            Assert.Equal(new[] { "SendError 打印提交失败" }, states);
        }

        [Fact]
        public void TestPageAndPrinterState()
        {
            int pages = Directory.GetFiles(Servers.PrinterJobs, "testpage-*").Length;
            PrinterAPI.PrintTestPage(Servers.Printer);
            Assert.Equal(pages + 1, Directory.GetFiles(Servers.PrinterJobs, "testpage-*").Length);
            Assert.Matches(@"^(Idle|Busy) \d+$", PrinterAPI.GetPrinterStates(Servers.Printer));
            Assert.Equal("连接打印机失败，请确认打印机是否联通", PrinterAPI.GetPrinterStates("127.0.0.3"));
        }

        [Fact]
        public void SocketSendJobDataReachesPrinterPortServer()
        {
            PrintJobModel job = Job("raw", "127.0.0.1");
            string[] before = Directory.GetFiles(Servers.ProgramSpoolFolder, "*-*.pcl");
            Assert.Equal(JobProcessState.SendOK, PrinterAPI.SocketSendJobData(job).JobProcessState);
            // The program writes that file on its own, so the test waits half a second before
            // looking.
            Thread.Sleep(500);
            string saved = Directory.GetFiles(Servers.ProgramSpoolFolder, "*-*.pcl").Except(before).Single();
            Assert.Equal("\x1B" + "Eraw\f", File.ReadAllText(saved));
            File.Delete(saved);
        }

        [Fact]
        public void NetworkToolClearsTheQueueAndUploadsTheWhiteList()
        {
            Assert.True(PrintQueueDomain.Clear(Servers.Printer));
            Assert.False(PrintQueueDomain.Clear("127.0.0.3"));
            string whiteList = StrategyDomain.CreateIPWhiteListXML(new List<string> { "10.0.0.1" });
            Assert.True(StrategyDomain.UploadStrategies(whiteList, Servers.Printer));
            Assert.Equal(whiteList, File.ReadAllText(Path.Combine(Servers.PrinterJobs, "strategies.xml")));
            Assert.False(StrategyDomain.UploadStrategies(whiteList, "127.0.0.3"));
        }
    }
}
