/*
 * Exercises the running program over TCP: configuration messages sent as GBK XML or as
 * AES-encrypted bytes, PJL-framed print jobs, and a capture port that writes each connection to a
 * .pcl file in the spool folder. Each test instance first calls Servers.Start, then uses the
 * Servers helpers to create a printer folder, exchange a message and find the files the program
 * writes. Assertions then read those files back from disk. Each test uses its own printer IP so
 * config files never collide, and the capture tests diff the spool folder against a snapshot taken
 * first, so files left by other runs are ignored.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using SafePrinter.Tools;
using Xunit;

namespace Tests
{
    public class SocketServerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Servers.Start runs before each one and
        /// must cope with being called again while the listeners on ports 2020, 2021 and 9100 are
        /// already up.
        /// </summary>
        public SocketServerTests()
        {
            Servers.Start();
        }

        private static XmlDocument Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        [Fact]
        public void BarcodeSettingReplacesTheBarcodeAndDeleteBarcodeSettingEmptiesIt()
        {
            string conf = Servers.NewPrinter("127.0.0.11");
            string reply = Servers.ExchangeGbk("<Msg type=\"BarcodeSetting\"><PrinterIP>127.0.0.11</PrinterIP><Barcode><InsertBarcode>false</InsertBarcode></Barcode></Msg>");
            Assert.Equal("<Msg type=\"BarcodeSettingResult\"><result>1</result></Msg>", reply);
            // Reloading the config from disk checks what was persisted, not only the reply text.
            XmlDocument doc = Load(conf);
            // InsertBarcode false becomes the whole inner XML of Barcode, and Local/BarcodeType is
            // set to 1 alongside it.
            Assert.Equal("<InsertBarcode>false</InsertBarcode>", doc.SelectSingleNode("/configuration/Barcode").InnerXml);
            Assert.Equal("1", doc.SelectSingleNode("/configuration/Local/BarcodeType").InnerText);

            reply = Servers.ExchangeGbk("<Msg type=\"DeleteBarcodeSetting\"><PrinterIP>127.0.0.11</PrinterIP></Msg>");
            Assert.Equal("<Msg type=\"DeleteBarcodeSettingResult\"><result>1</result></Msg>", reply);
            // The delete leaves an empty Barcode element in place rather than removing it, so
            // SelectSingleNode still finds a node here.
            Assert.Equal("", Load(conf).SelectSingleNode("/configuration/Barcode").InnerXml);
        }

        [Fact]
        public void DBSettingSetsTheServerAndDeleteDBSettingResetsIt()
        {
            string conf = Servers.NewPrinter("127.0.0.12");
            string reply = Servers.ExchangeGbk("<Msg type=\"DBSetting\"><PrinterIP>127.0.0.12</PrinterIP><DBEnable>1</DBEnable><ServerIP>10.0.0.7</ServerIP></Msg>");
            Assert.Equal("<Msg type=\"DBSettingResult\"><result>1</result></Msg>", reply);
            XmlDocument doc = Load(conf);
            Assert.Equal("10.0.0.7", doc.SelectSingleNode("/configuration/DB/ServerIP").InnerText);
            Assert.Equal("1", doc.SelectSingleNode("/configuration/DB/DBType").InnerText);
            Assert.Equal("1", doc.SelectSingleNode("/configuration/DB/DBEnable").InnerText);

            reply = Servers.ExchangeGbk("<Msg type=\"DeleteDBSetting\"><PrinterIP>127.0.0.12</PrinterIP></Msg>");
            Assert.Equal("<Msg type=\"DeleteDBSettingResult\"><result>1</result></Msg>", reply);
            // After the delete, ServerIP is emptied and DBType returns to 0; DBEnable is not
            // checked after the reset.
            doc = Load(conf);
            Assert.Equal("", doc.SelectSingleNode("/configuration/DB/ServerIP").InnerText);
            Assert.Equal("0", doc.SelectSingleNode("/configuration/DB/DBType").InnerText);
        }

        [Theory]
        [InlineData("BarcodeSetting")]
        [InlineData("DBSetting")]
        [InlineData("DeleteBarcodeSetting")]
        [InlineData("DeleteDBSetting")]
        public void APrinterIPOutsideTheDataFolderIsRefused(string type)
        {
            // Joined to the data folder as a folder name, ../../escape would climb out of it, so
            // every type that names a printer must answer result 0 with the error text. The empty
            // Barcode element lets one body serve all four types.
            string reply = Servers.ExchangeGbk("<Msg type=\"" + type + "\"><PrinterIP>../../escape</PrinterIP><Barcode /></Msg>");
            Assert.Equal("<Msg type=\"" + type + "Result\"><result>0</result><msg>打印机ip不合法！</msg></Msg>", reply);
        }

        [Fact]
        public void AnEncryptedMessageGetsAnEncryptedReply()
        {
            Servers.NewPrinter("127.0.0.13");
            Encoding gbk = Encoding.GetEncoding("gbk");
            // The XML is GBK-encoded before encryption and Servers.Frame wraps the ciphertext; the
            // reply reads as XML only after Decrypt, which shows the answer is encrypted too.
            byte[] body = AESHelper.Encrypt(gbk.GetBytes("<Msg type=\"DBSetting\"><PrinterIP>127.0.0.13</PrinterIP><DBEnable>0</DBEnable><ServerIP>10.0.0.8</ServerIP></Msg>"));
            byte[] reply = Servers.Exchange(2020, Servers.Frame(body));
            Assert.Equal("<Msg type=\"DBSettingResult\"><result>1</result></Msg>", gbk.GetString(AESHelper.Decrypt(reply)));
        }

        [Fact]
        public void UnknownAndUnreadableMessagesAreAnswered()
        {
            // A well-formed Msg with an unknown type is echoed after the fixed prefix; input that
            // is not XML gets the same prefix with nothing after it.
            Assert.Equal("无法识别的type类型。接收到的数据为：<Msg type=\"Nothing\" />", Servers.ExchangeGbk("<Msg type=\"Nothing\" />"));
            Assert.Equal("无法识别的type类型。接收到的数据为：", Servers.ExchangeGbk("neither xml nor aes"));
        }

        [Fact]
        public void APjlFramedPrintJobIsAcknowledged()
        {
            // The GUID makes the body unique, so the log check below cannot match an entry written
            // by an earlier run.
            string body = "<Msg type=\"PrintJob\"><JobName>报告" + Guid.NewGuid().ToString("N") + "</JobName></Msg>";
            // The GBK body sits between the PJL prefix and the Universal Exit Language sequence
            // ESC%-12345X; GBK is needed because the job name holds Chinese text.
            byte[] request = Encoding.ASCII.GetBytes("\x1B%-12345X@PJL").Concat(Encoding.GetEncoding("gbk").GetBytes(body)).Concat(Encoding.ASCII.GetBytes("\x1B%-12345X")).ToArray();
            // A print job gets no reply bytes at all, so the log line is the only evidence that
            // the body was parsed.
            Assert.Empty(Servers.Exchange(2021, request));
            // The program logs the body it received.
            using (StreamReader log = new StreamReader(new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "client.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // FileShare.ReadWrite above lets the test open client.log while the program still
                // holds it open for writing.
                Assert.Contains("接收到的消息体：" + body, log.ReadToEnd());
            }
        }

        /// <summary>
        /// Connects to port 9100 and requires the 16-byte greeting before sending. With reset, it
        /// waits 300 ms and closes with a zero linger timeout, which makes the socket send RST
        /// instead of a normal FIN, so the server sees the connection fail in the middle of a job.
        /// </summary>
        private static void Capture(byte[] data, bool reset = false)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 9100))
            {
                byte[] greeting = new byte[16];
                // A short read fails here, so the greeting must arrive whole in one read.
                Assert.Equal(16, client.GetStream().Read(greeting, 0, 16));
                Assert.Equal("Server Say Hello", Encoding.ASCII.GetString(greeting));
                client.GetStream().Write(data, 0, data.Length);
                if (reset)
                {
                    Thread.Sleep(300);
                    client.Client.LingerState = new LingerOption(true, 0);
                    client.Client.Close();
                }
            }
        }

        [Fact]
        public void PrinterPortServerGreetsAndSavesWhatItReceives()
        {
            string[] before = Directory.GetFiles(Servers.ProgramSpoolFolder, "*.pcl");
            byte[] data = Encoding.ASCII.GetBytes("\x1B" + "Eraw capture\f");
            Capture(data);
            // The wait gives the server time to finish and close the file after the client
            // disconnects.
            Thread.Sleep(500);
            // Single fails if the capture produced no file or more than one.
            string saved = Directory.GetFiles(Servers.ProgramSpoolFolder, "*.pcl").Except(before).Single();
            Assert.Equal(data, File.ReadAllBytes(saved));
            File.Delete(saved);

            // Two clients each send 4 << 20 = 4,194,304 copies of one letter at the same time.
            Thread[] clients = "AB".Select(c => new Thread(() => Capture(Enumerable.Repeat((byte)c, 4 << 20).ToArray()))).ToArray();
            Array.ForEach(clients, t => t.Start());
            Array.ForEach(clients, t => t.Join());
            Thread.Sleep(1000);
            string[] jobs = Directory.GetFiles(Servers.ProgramSpoolFolder, "*.pcl").Except(before).ToArray();
            // A file's distinct bytes collapse to one letter only if it holds one client's data
            // unmixed; sorting yields A, B whichever client finished first.
            Assert.Equal(new[] { "A", "B" }, jobs.Select(f => Encoding.ASCII.GetString(File.ReadAllBytes(f).Distinct().ToArray())).OrderBy(c => c));
            Array.ForEach(jobs, File.Delete);
        }

        [Fact]
        public void PrinterPortServerDropsAJobWhoseClientResetsAndGoesOn()
        {
            string[] before = Directory.GetFiles(Servers.ProgramSpoolFolder, "*.pcl");
            Capture(Encoding.ASCII.GetBytes("\x1B" + "Epartial"), true);
            Capture(Encoding.ASCII.GetBytes("after"));
            Thread.Sleep(500);
            string[] saved = Directory.GetFiles(Servers.ProgramSpoolFolder, "*.pcl").Except(before).ToArray();
            // The reset job may leave an empty file, so empty files are filtered out: the test
            // requires that none of the partial bytes are kept and that the next connection is
            // still captured.
            Assert.Equal(new[] { "after" }, saved.Select(File.ReadAllText).Where(text => text.Length > 0));
            Array.ForEach(saved, File.Delete);
        }
    }
}
