using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using SafePrinter.Client;
using SafePrinter.Common;
using SafePrinter.Core.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts, once, the program as its README does, in a folder of its own, and the printer
    /// stand-in on 127.0.0.2; the tests run in the program's output folder.
    /// </summary>
    static class Servers
    {
        public const string Printer = "127.0.0.2";
        /// <summary>
        /// Program.SpoolFolder is resolved against the tests' working folder here.
        /// ProgramSpoolFolder resolves it against program-run, the started program's working
        /// folder.
        /// </summary>
        public static readonly string SpoolFolder = Path.GetFullPath(Program.SpoolFolder);
        public static readonly string ProgramFolder = Path.GetFullPath("program-run");
        public static readonly string ProgramSpoolFolder = Path.Combine(ProgramFolder, Program.SpoolFolder);
        public static readonly string PrinterJobs = Path.GetFullPath("printer-jobs");
        /// <summary>
        /// Collects in memory every log4net event of the test process, including those of program
        /// code that the tests call directly.
        /// </summary>
        public static readonly MemoryAppender Log = new MemoryAppender();

        static Servers()
        {
            BasicConfigurator.Configure(Log);
            // Folders left by an earlier run are removed, so file counts and spool checks start
            // empty.
            foreach (string folder in new[] { SpoolFolder, ProgramFolder, PrinterJobs })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            Directory.CreateDirectory(SpoolFolder);
            Directory.CreateDirectory(ProgramFolder);
            ProcessStartInfo start = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "SafePrinter.Client.exe")
            {
                WorkingDirectory = ProgramFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            Process program = Process.Start(start);
            // Both redirected streams are read in the background so the program never blocks on a
            // full pipe.
            program.BeginOutputReadLine();
            program.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => program.Kill();
            // The loop makes up to 100 tries 200 ms apart, about 20 s in all. A failed Assert here
            // throws from the static constructor, and every later use of Servers then gives a
            // TypeInitializationException.
            for (int i = 0; !Listening(9100); i++)
            {
                Assert.True(i < 100, "the program did not start");
                Thread.Sleep(200);
            }
            new PrinterStandIn.Printer(Printer, PrinterJobs).Start();
        }

        private static bool Listening(int port)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void Start()
        {
        }

        /// <summary>
        /// A fresh printer folder made from the shipped defaults; gives its conf.xml.
        /// </summary>
        public static string NewPrinter(string ip)
        {
            string dir = Path.Combine(SPSettings.DataFolderPath(), ip);
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            PrinterSetting.CreateConfigFile(ip);
            return Path.Combine(dir, "conf.xml");
        }

        /// <summary>
        /// Sends bytes to a port and reads one reply framed as a 4-byte little-endian length.
        /// </summary>
        public static byte[] Exchange(int port, byte[] request)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                stream.Write(request, 0, request.Length);
                // BitConverter reads the 4 length bytes in the machine's byte order, which is
                // little-endian on x86 and x64.
                int length = BitConverter.ToInt32(Read(stream, 4), 0);
                return Read(stream, length);
            }
        }

        public static byte[] Frame(byte[] body)
        {
            // For a 3-byte body this gives 03 00 00 00 followed by the body on a little-endian
            // machine.
            return BitConverter.GetBytes(body.Length).Concat(body).ToArray();
        }

        public static string ExchangeGbk(string message)
        {
            Encoding gbk = Encoding.GetEncoding("gbk");
            // Port 2020 takes GBK text framed with the 4-byte length and answers the same way.
            return gbk.GetString(Exchange(2020, Frame(gbk.GetBytes(message))));
        }

        private static byte[] Read(NetworkStream stream, int length)
        {
            byte[] data = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(data, read, length - read);
                // NetworkStream.Read may return fewer bytes than asked, so this loops; 0 means the
                // peer closed the connection.
                Assert.True(n > 0, "connection closed before the reply ended");
                read += n;
            }
            return data;
        }

        /// <summary>
        /// The messages logged so far that contain the text.
        /// </summary>
        public static string[] Logged(string text)
        {
            // Matches on the rendered text, so any substring of a message counts, and events from
            // all tests so far are searched.
            return Log.GetEvents().Select(e => e.RenderedMessage).Where(m => m.Contains(text)).ToArray();
        }
    }
}
