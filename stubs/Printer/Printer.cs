// Stand-in for an LSP-30 printer's web service (a device, which cannot be had here):
//   mono PrinterStandIn.exe <loopback address> <jobs folder>
// serves http://<address>:9100/lsp/*.php and answers from the jobs it has received.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using SafePrinter.Client.Services;
using SafePrinter.Core.Models;
using SafePrinter.Tools;

namespace PrinterStandIn
{
    public class Printer
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private class Job
        {
            public JobStatus Status = JobStatus.Queueing;
            public MemoryStream Data = new MemoryStream();
        }

        private readonly Dictionary<string, Job> jobs = new Dictionary<string, Job>();
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public Printer(string address, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            listener.Prefixes.Add("http://" + address + ":9100/lsp/");
        }

        public static void Main(string[] args)
        {
            new Printer(args[0], args[1]).Start();
            Console.WriteLine("LSP-30 printer stand-in: http://" + args[0] + ":9100/lsp/, jobs in " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = 200;
                string reply;
                lock (jobs)
                {
                    reply = Answer(context.Request, ref status);
                }
                Console.WriteLine(context.Request.Url.AbsolutePath + " -> " + status + " " + reply);
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Answer(HttpListenerRequest request, ref int status)
        {
            byte[] body;
            using (MemoryStream stream = new MemoryStream())
            {
                request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }
            string page = request.Url.AbsolutePath.Substring("/lsp/".Length);
            if (page == "print.php")
            {
                return Print(request.ContentType, body);
            }
            NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            string jobID = form["jobID"] ?? "";
            Job job;
            jobs.TryGetValue(jobID, out job);
            switch (page)
            {
                case "getJobStatus.php":
                    if (job == null)
                    {
                        status = 404;
                        return "unknown job " + jobID;
                    }
                    return XMLHelper.Serializer(new JobStatusModel
                    {
                        JobStatus = job.Status,
                        DeviceStatus = "Online",
                        PrintStatus = State(),
                        PrintErrorCode = "",
                        ReadableStatus = job.Status.ToString()
                    });
                case "cancelJob.php":
                    if (job == null)
                    {
                        return "3002";
                    }
                    job.Status = JobStatus.Cancelled;
                    return "1001";
                case "removeJobStatus.php":
                    return jobs.Remove(jobID) ? "1001" : "3002";
                case "printTestPage.php":
                    File.WriteAllText(Path.Combine(folder, "testpage-" + DateTime.Now.Ticks + ".pcl"), "\x1B" + "ELSP-30 test page\f");
                    return "1001";
                case "listJobs.php":
                    return string.Join("\n", jobs.Select(j => j.Key + " " + j.Value.Status));
                case "printerstatus.php":
                    return State() + " " + jobs.Count;
                case "clear.php":
                    foreach (string id in jobs.Where(j => j.Value.Status != JobStatus.Completed).Select(j => j.Key).ToList())
                    {
                        jobs.Remove(id);
                    }
                    return "1001";
                case "config-strategies.php":
                    try
                    {
                        File.WriteAllBytes(Path.Combine(folder, "strategies.xml"), AESHelper.Decrypt(Convert.FromBase64String(form["strategies"])));
                        return "1001";
                    }
                    catch (Exception)
                    {
                        return "3001";
                    }
                default:
                    status = 404;
                    return "";
            }
        }

        private string State()
        {
            return jobs.Values.Any(j => j.Status == JobStatus.Queueing) ? "Busy" : "Idle";
        }

        /// <summary>
        /// A part named ..._n.pcl adds to its job's data, ..._end.pcl completes it, any other name is
        /// a whole job; a completed job is decrypted when its encryption is aesecb and saved as JobID.pcl.
        /// </summary>
        private string Print(string contentType, byte[] body)
        {
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + "boundary=".Length);
            Dictionary<string, string> fields = new Dictionary<string, string>();
            string fileName = null;
            byte[] data = null;
            foreach (string part in Latin1.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headEnd = part.IndexOf("\r\n\r\n");
                if (headEnd < 0)
                {
                    continue;
                }
                string head = part.Substring(0, headEnd);
                string value = part.Substring(headEnd + 4, part.Length - headEnd - 6);
                Match file = Regex.Match(head, "filename=\"([^\"]*)\"");
                if (file.Success)
                {
                    fileName = file.Groups[1].Value;
                    data = Latin1.GetBytes(value);
                }
                else
                {
                    fields[Regex.Match(head, "name=\"([^\"]*)\"").Groups[1].Value] = value;
                }
            }
            try
            {
                PCLXmlInfoModel info = XMLHelper.Deserialize<PCLXmlInfoModel>(Encoding.UTF8.GetString(AESHelper.Decrypt(Convert.FromBase64String(fields["jobInfo"]))));
                Job job;
                if (!jobs.TryGetValue(info.JobID, out job))
                {
                    job = jobs[info.JobID] = new Job();
                }
                if (Regex.IsMatch(fileName, @"_\d+\.pcl$"))
                {
                    job.Data.Write(data, 0, data.Length);
                    return "1001";
                }
                byte[] pcl = fileName.EndsWith("_end.pcl") ? job.Data.ToArray() : data;
                if (fields["encryption"] == "aesecb")
                {
                    pcl = AESHelper.Decrypt(pcl);
                }
                File.WriteAllBytes(Path.Combine(folder, info.JobID + ".pcl"), pcl);
                job.Status = JobStatus.Completed;
                return "1001";
            }
            catch (Exception)
            {
                return "3001";
            }
        }
    }
}
