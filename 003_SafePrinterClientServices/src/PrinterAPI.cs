/*
 * Sends print jobs and control requests to network printers that serve an HTTP interface on port
 * 9100 under /lsp/. A job can be sent in one of three ways: a single multipart POST retried in a
 * loop, a chunked upload whose parts all go through HttpSendJobData, or a raw TCP stream of the
 * file. Each way writes its outcome onto the PrintJobModel it was given (JobProcessState,
 * JobResult, JobResultInfo) and returns that same object. Printer replies are read for leading
 * codes: 1001 and 2003 count as sent, 2001 as permission refused, 3001 as a receive failure, and
 * 2002 makes the sender wait. The job upload methods choose HTTPS from the job's SSL field, while
 * the other requests read it from configuration. Each call builds its own HttpHelper and HttpItem,
 * so no state is shared between calls, and every method blocks the calling thread while it waits
 * or sleeps.
 */
using SafePrinter.Client.Models;
using SafePrinter.Common;
using SafePrinter.Core.Models;
using SafePrinter.Tools;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SafePrinter.Client.Services
{
    /// <summary>
    /// 打印机API
    /// </summary>
    public static class PrinterAPI
    {      

        #region 发送作业

        /// <summary>
        /// 上传作业
        /// </summary>
        /// <param name="printJob"></param>
        /// <returns></returns>
        public static PrintJobModel SendJobData(PrintJobModel printJob,int i)
        {
            // isJump is set only when the retry count runs out, so the loop otherwise ends through
            // one of the returns inside the try block.
            bool isJump = false;
            int num = 0;
            // Each pass that does not return adds one to num and waits 3 s, and the pass that
            // brings num to 3 ends the loop. A 2002 reply first sets num back to 0, so after the
            // increment the count is 1 and two more failing passes are needed; steady 2002 replies
            // keep the loop running.
            while (!isJump)
            {
                try
                {
                    DateTime time = DateTime.Now;
                    LogHelper.Debug(string.Format("准备上传作业：{0} {1} {2}",time,printJob.GUID,printJob.PCLXmlInfo.PortName));

                    HttpHelper httpHelper = new HttpHelper();
                    HttpItem item = new HttpItem();
                    // A new boundary is built from the current tick count in hex on every pass, so
                    // each retry posts with its own multipart separator.
                    item.Boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");//重要:设置Boundary边界
                    // PortName is used as the printer's host name or address, and the printer's
                    // web interface is reached on port 9100.
                    item.URL = $"http://{printJob.PCLXmlInfo.PortName}:9100/lsp/print.php";
                    item.Method = "Post";
                    item.Encoding = Encoding.UTF8;
                    item.PostDataType = PostDataType.FilePath;
                    item.PostEncoding = Encoding.UTF8;
                    item.PostfilePath = printJob.JobPclFilePath;//指定上传的文件位置
                    item.ContentType = "multipart/form-data; boundary=" + item.Boundary;//指定不同参数的边界，比如：在item.Postvalues中参数数量大于1时我们使用item.Boundary来区分不同的参数
                    item.Postvalues = new System.Collections.Specialized.NameValueCollection();
                    string str = XMLHelper.Serializer(printJob.PCLXmlInfo);
                    LogHelper.Debug(str);
                    // The job description travels as text: PCLXmlInfo is serialized to XML, turned
                    // into UTF-8 bytes, encrypted with AESHelper, and Base64-encoded so that it
                    // fits in a form field.
                    item.Postvalues.Add("jobInfo", Convert.ToBase64String(AESHelper.Encrypt(Encoding.UTF8.GetBytes(str))));//设置上传信息
                    item.Postvalues.Add("encryption", printJob.Encryption);
                    // 1000 * 60 * 5 = 300000 ms, so a large upload may take up to five minutes
                    // before it times out.
                    item.Timeout = 1000*60*5;
                    if (printJob.SSL == "1")
                    {
                        item.URL = item.URL.Replace("http://", "https://");
                        LogHelper.Debug("启用ssl加密：" + item.CerPath);
                    }

                    LogHelper.Debug(string.Format("准备上传作业完成：{0} {1} {2}", time,printJob.GUID,printJob.PCLXmlInfo.PortName));

                    HttpResult httpResult = httpHelper.GetHtml(item);

                    LogHelper.Debug(string.Format("上传作业完成：{0} {1} {2}", time,printJob.GUID,printJob.PCLXmlInfo.PortName));
                    LogHelper.Debug("上传作业返回：" + httpResult.Html);
                    if (httpResult.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The codes are matched as prefixes of the body, so a reply such as "1001
                        // ok" also counts as success.
                        if (httpResult.Html.StartsWith("1001") || httpResult.Html.StartsWith("2003"))
                        {
                            printJob.JobProcessState = JobProcessState.SendOK;
                            return printJob;
                        }
                        else if (httpResult.Html.StartsWith("2001"))
                        {
                            printJob.JobProcessState = JobProcessState.SendError;
                            printJob.JobResult = 0;
                            printJob.JobResultInfo = "权限拒绝";
                            return printJob;
                        }
                        else if (httpResult.Html.StartsWith("2002"))
                        {
                            // A 2002 reply gets a 1 s pause here and then falls through to the
                            // error state below, plus the usual 3 s wait, before the upload is
                            // sent again.
                            num = 0;
                            System.Threading.Thread.Sleep(1000);
                        }
                        else if (httpResult.Html.StartsWith("3001"))
                        {
                            printJob.JobProcessState = JobProcessState.SendError;
                            printJob.JobResult = 0;
                            printJob.JobResultInfo = "打印机接收失败";
                            return printJob;
                        }
                    }
                    // These values are interim. The next pass replaces them, and if the count runs
                    // out they are overwritten with 连接打印机失败. They are reached after a non-200
                    // status, an unrecognised code, or a 2002 reply.
                    printJob.JobProcessState = JobProcessState.SendError;
                    printJob.JobResult = 0;
                    printJob.JobResultInfo = "打印机状态异常";
                }
                catch (Exception ex)
                {
                    // Any exception, from reading the file, encrypting, or the request itself,
                    // counts as one failed pass, the same as a bad reply.
                    LogHelper.Error(string.Format("上传作业失败：{0} {1} ", printJob.GUID,printJob.PCLXmlInfo.PortName));
                    LogHelper.Error(ex);
                }
                num++;
                // The 3 s wait also happens after the last failed pass, just before the job is
                // marked as failed.
                System.Threading.Thread.Sleep(1000 * 3);
                if (num == 3)
                {
                    isJump = true;
                    printJob.JobProcessState = JobProcessState.SendError;
                    printJob.JobResult = 0;
                    printJob.JobResultInfo = "连接打印机失败";
                }
            }
            return printJob;
        }

        #region 分批发送作业
        /// <summary>
        /// 上传作业
        /// </summary>
        /// <param name="printJob"></param>
        /// <returns></returns>
        public static PrintJobModel SendJobDataBySplit(PrintJobModel printJob)
        {
            // Chunked upload: the file goes out as 256 KB parts, then a final "end" part. A part
            // without an OK reply ends the upload; otherwise the reply to the last part decides.
            try
            {
                // Only the final log line uses this start time.
                DateTime time = DateTime.Now;
                HttpHelper httpHelper = new HttpHelper();
                HttpItem item = new HttpItem();
                item.Boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");//重要:设置Boundary边界
                item.URL = $"http://{printJob.PCLXmlInfo.PortName}:9100/lsp/print.php";
                item.Method = "Post";
                item.Encoding = Encoding.UTF8;
                item.PostDataType = PostDataType.FilePath;
                item.PostEncoding = Encoding.UTF8;
                item.PostfilePath = printJob.JobPclFilePath;//指定上传的文件位置
                item.ContentType = "multipart/form-data; boundary=" + item.Boundary;//指定不同参数的边界，比如：在item.Postvalues中参数数量大于1时我们使用item.Boundary来区分不同的参数
                item.Postvalues = new System.Collections.Specialized.NameValueCollection();


                // This upload path is the one that copies ClientUserName into the job info's
                // UserID before serializing, so the user ends up inside the encrypted jobInfo
                // field.
                printJob.PCLXmlInfo.UserID = printJob.ClientUserName;
                string str = XMLHelper.Serializer(printJob.PCLXmlInfo);

                item.Postvalues.Add("jobInfo", Convert.ToBase64String(AESHelper.Encrypt(Encoding.UTF8.GetBytes(str))));//设置上传信息
                item.Postvalues.Add("encryption", printJob.Encryption);
                item.Timeout = 5 * 60 * 1000;
                if (printJob.SSL == "1")
                {
                    item.URL = item.URL.Replace("http://", "https://");
                    LogHelper.Debug("启用ssl加密：" + item.CerPath);
                }



                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                using (FileStream fileStream = new FileStream(item.PostfilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Parts are at most 256 * 1024 = 262144 bytes. A 600 KB file (614400 bytes)
                    // goes out as parts 1 and 2 of 262144 bytes each, part 3 of 90112 bytes, and
                    // then the end marker.
                    byte[] buffer = new byte[256 * 1024];
                    int num = 0;
                    num = 0;
                    int split = 1;
                    while ((num = fileStream.Read(buffer, 0, 256 * 1024)) != 0)
                    {
                        // The exact byte count is copied so that a short last part does not carry
                        // leftover bytes from the previous read.
                        byte[] buffer0 = new byte[num];
                        Array.Copy(buffer, 0, buffer0, 0, num);
                        // Each part is posted under a numbered file name, for example job.pcl
                        // becomes job_1.pcl, then job_2.pcl, and so on.
                        item.PostfilePath = printJob.JobPclFilePath.Replace(".pcl", "_" + split + ".pcl");
                        // A part that gets no OK reply ends the upload, so no end marker follows a
                        // truncated job.
                        HttpResult partResult = HttpSendJobData(httpHelper, item, buffer0, split.ToString());
                        if (partResult.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            printJob.JobProcessState = JobProcessState.SendError;
                            printJob.JobResult = 0;
                            printJob.JobResultInfo = "打印机状态异常";
                            return printJob;
                        }
                        // split counts from 1 and is the number that HttpSendJobData receives as
                        // its page argument.
                        split++;
                    }
                    item.PostfilePath = printJob.JobPclFilePath.Replace(".pcl", "_end.pcl");
                    // The end marker is the UTF-8 text "end", posted under the name job_end.pcl,
                    // and only the reply to this request decides the job's outcome.
                    var result = HttpSendJobData(httpHelper, item, Encoding.UTF8.GetBytes("end"), "end");
                    fileStream.Close();
                    LogHelper.Debug(string.Format("上传作业完成：{0} {1} {2}", time, printJob.GUID, printJob.PCLXmlInfo.PortName));
                    if (result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Unlike the single-request upload, the codes here may appear anywhere in
                        // the body, not only at its start.
                        if (result.Html.Contains("1001") || result.Html.Contains("2003"))
                        {
                            printJob.JobProcessState = JobProcessState.SendOK;
                            return printJob;
                        }
                        else if (result.Html.Contains("2001"))
                        {
                            printJob.JobProcessState = JobProcessState.SendError;
                            printJob.JobResult = 0;
                            printJob.JobResultInfo = "权限拒绝";
                            return printJob;
                        }
                        else if (result.Html.Contains("2002"))
                        {
                            // In this path, 2002 does not lead to a retry: after one second the
                            // method returns with the job's state left as it was on entry.
                            System.Threading.Thread.Sleep(1000);
                        }
                        else if (result.Html.Contains("3001"))
                        {
                            printJob.JobProcessState = JobProcessState.SendError;
                            printJob.JobResult = 0;
                            printJob.JobResultInfo = "打印机接收失败";
                            return printJob;
                        } 
                    }
                    else
                    {
                        // A non-200 reply to the end marker marks the job as an error even though
                        // every data part was accepted.
                        printJob.JobProcessState = JobProcessState.SendError;
                        printJob.JobResult = 0;
                        printJob.JobResultInfo = "打印机状态异常";
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception leaves the job's state untouched, so the caller sees whatever state
                // the job had on entry.
                LogHelper.Error(string.Format("上传作业失败：{0} {1} ", printJob.GUID, printJob.PCLXmlInfo.PortName));
                LogHelper.Error(ex);  
            }
            // Only paths that fall through to here get OperateTime stamped; the early returns
            // above do not set it.
            printJob.OperateTime = DateTime.Now;
            return printJob;
        }
        #endregion

        #region HTTP发送作业
        /// <summary>
        /// 上传作业
        /// </summary>
        /// <param name="httpHelper"></param>
        /// <param name="item"></param>
        /// <param name="data"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static HttpResult HttpSendJobData(HttpHelper httpHelper,HttpItem item, byte[] data, string page)
        {
            try
            {
                DateTime sp = DateTime.Now;
                LogHelper.Debug("开始上传数据：" + sp);
                // The data is written into the caller's item, so each call replaces the previous
                // part's bytes. Other settings on item, such as URL, Postvalues and Boundary, stay
                // as the caller set them for every part.
                item.PostdataByte = data;


                HttpResult httpResult = httpHelper.GetHtml(item);

                LogHelper.Debug("上传作业结束：" + (DateTime.Now - sp));
                LogHelper.Debug("上传作业返回：" + httpResult.Html);
                return httpResult;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                // On an exception the caller gets a new, empty HttpResult instead of an exception,
                // and decides what it means from its StatusCode.
                return new HttpResult();
            }
        }

        /// <summary>
        /// 发送作业
        /// </summary>
        /// <param name="printJob"></param>
        /// <returns></returns>
        public static PrintJobModel SocketSendJobData(PrintJobModel printJob)
        {
            // Raw socket send: streams the file in 1 KB blocks straight over TCP to port 9100 of
            // the job's printer, with no reply protocol.
            bool isJump = false;
            // num counts failed attempts; here the limit below is reached after the first one.
            int num = 0;
            while (!isJump)
            {
                try
                {
                    DateTime time = DateTime.Now;
                    // PortName must be a literal IP address here. IPAddress.Parse throws on a host
                    // name, and the catch below treats that as a failed attempt.
                    string ip = printJob.PCLXmlInfo.PortName;
                    int port = 9100;

                    //创建客户端socket    
                    using Socket socket = new Socket(IPAddress.Parse(ip).AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    //连接服务器端
                    socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
                    // The timeout is set after Connect, so it applies only to the writes. The
                    // connect attempt itself uses the socket's default timeout.
                    socket.SendTimeout = 5 * 60 * 1000;
                    using NetworkStream stream = new NetworkStream(socket);

                    using FileStream fileStream = new FileStream(printJob.JobPclFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // The file is written in 1024-byte blocks, each flushed. A 10 KB file takes
                    // ten writes.
                    byte[] buffer = new byte[1024];
                    int num0 = 0;
                    while ((num0 = fileStream.Read(buffer, 0, 1024)) != 0)
                    {
                        stream.Write(buffer, 0, num0);
                        stream.Flush();
                    }
                    fileStream.Close();
                    // Shutting down both directions signals the end of the job data to the
                    // printer. The using declarations then dispose the stream and the socket when
                    // the scope ends, including on the exception path.
                    socket.Shutdown(SocketShutdown.Both);

                    // No reply is read; a send that completes counts as sent.
                    printJob.JobProcessState = JobProcessState.SendOK;
                    return printJob;
                }
                catch (Exception ex)
                {
                    LogHelper.Error(string.Format("上传作业失败：{0} {1} ", printJob.GUID, printJob.PCLXmlInfo.PortName));
                    LogHelper.Error(ex);
                }
                num++;
                // The 3 s pause runs even though no second attempt follows.
                System.Threading.Thread.Sleep(1000 * 3);
                // Stops after one failed attempt, which ends the job with "连接打印机失败".
                if (num == 1)
                {
                    isJump = true;
                    printJob.JobProcessState = JobProcessState.SendError;
                    printJob.JobResult = 0;
                    printJob.JobResultInfo = "连接打印机失败";
                }
            }
            return printJob;
        }

        /// <summary>
        /// 发送作业
        /// </summary>
        /// <param name="printJob"></param>
        /// <returns></returns>
        public static PrintJobModel SendJobData(PrintJobModel printJob)
        {
            // Uses the same retry scheme as the overload that takes an extra int: three counted
            // passes, 2002 resets the count, and 连接打印机失败 is set when the count runs out. The only
            // difference is that this one does not log the serialized job XML.
            bool isJump = false;
            int num = 0;
            while (!isJump)
            {
                try
                {
                    DateTime time = DateTime.Now;
                    LogHelper.Debug(string.Format("准备上传作业：{0} {1} {2}", time, printJob.GUID, printJob.PCLXmlInfo.PortName));

                    HttpHelper httpHelper = new HttpHelper();
                    HttpItem item = new HttpItem();
                    item.Boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");//重要:设置Boundary边界
                    item.URL = $"http://{printJob.PCLXmlInfo.PortName}:9100/lsp/print.php";
                    item.Method = "Post";
                    item.Encoding = Encoding.UTF8;
                    item.PostDataType = PostDataType.FilePath;
                    item.PostEncoding = Encoding.UTF8;
                    item.PostfilePath = printJob.JobPclFilePath;//指定上传的文件位置
                    item.ContentType = "multipart/form-data; boundary=" + item.Boundary;//指定不同参数的边界，比如：在item.Postvalues中参数数量大于1时我们使用item.Boundary来区分不同的参数
                    item.Postvalues = new System.Collections.Specialized.NameValueCollection();
                    // The job info is serialized, encrypted with AESHelper and Base64-encoded into
                    // jobInfo, the same way as in the other overload.
                    string str = XMLHelper.Serializer(printJob.PCLXmlInfo);
                    item.Postvalues.Add("jobInfo", Convert.ToBase64String(AESHelper.Encrypt(Encoding.UTF8.GetBytes(str))));//设置上传信息
                    item.Postvalues.Add("encryption", printJob.Encryption);
                    item.Timeout = 1000 * 60 * 5;
                    if (printJob.SSL == "1")
                    {
                        item.URL = item.URL.Replace("http://", "https://");
                        LogHelper.Debug("启用ssl加密：" + item.CerPath);
                    }

                    LogHelper.Debug(string.Format("准备上传作业完成：{0} {1} {2}", time, printJob.GUID, printJob.PCLXmlInfo.PortName));

                    HttpResult httpResult = httpHelper.GetHtml(item);

                    LogHelper.Debug(string.Format("上传作业完成：{0} {1} {2}", time, printJob.GUID, printJob.PCLXmlInfo.PortName));
                    LogHelper.Debug("上传作业返回：" + httpResult.Html);
                    if (httpResult.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        if (httpResult.Html.StartsWith("1001") || httpResult.Html.StartsWith("2003"))
                        {
                            printJob.JobProcessState = JobProcessState.SendOK;
                            return printJob;
                        }
                        else if (httpResult.Html.StartsWith("2001"))
                        {
                            printJob.JobProcessState = JobProcessState.SendError;
                            printJob.JobResult = 0;
                            printJob.JobResultInfo = "权限拒绝";
                            return printJob;
                        }
                        else if (httpResult.Html.StartsWith("2002"))
                        {
                            // As in the other overload, 2002 sets the count back so that a busy
                            // printer does not use up the three attempts.
                            num = 0;
                            System.Threading.Thread.Sleep(1000);
                        }
                        else if (httpResult.Html.StartsWith("3001"))
                        {
                            printJob.JobProcessState = JobProcessState.SendError;
                            printJob.JobResult = 0;
                            printJob.JobResultInfo = "打印机接收失败";
                            return printJob;
                        }
                    }
                    // These values are interim. They are replaced by the next pass or overwritten
                    // with 连接打印机失败 when the count reaches 3.
                    printJob.JobProcessState = JobProcessState.SendError;
                    printJob.JobResult = 0;
                    printJob.JobResultInfo = "打印机状态异常";
                }
                catch (Exception ex)
                {
                    LogHelper.Error(string.Format("上传作业失败：{0} {1} ", printJob.GUID, printJob.PCLXmlInfo.PortName));
                    LogHelper.Error(ex);
                }
                num++;
                // A 3000 ms wait runs between passes, including the last one.
                System.Threading.Thread.Sleep(3000);
                if (num == 3)
                {
                    isJump = true;
                    printJob.JobProcessState = JobProcessState.SendError;
                    printJob.JobResult = 0;
                    printJob.JobResultInfo = "连接打印机失败";
                }
            }
            return printJob;
        }
        #endregion
        #endregion


        #region 获取打印机作业状态
        /// <summary>
        /// 获取打印机作业状态
        /// </summary>
        /// <param name="jobid"></param>
        /// <param name="printerip"></param>
        public static JobStatusModel GetJobStates(string jobid,string printerip)
        {
            JobStatusModel result;
            try
            {
                DateTime time = DateTime.Now;
                LogHelper.Debug(string.Format("开始获取作业日志：{0} {1} {2}", time, jobid, printerip));
                // The job is identified to the printer only by the jobID form field posted below.
                string url = "http://" + printerip + ":9100/lsp/getJobStatus.php";
                HttpHelper httpHelper = new HttpHelper();
                HttpItem httpItem = new HttpItem();
                httpItem.URL = url;
                httpItem.Method = "Post";
                httpItem.ContentType = "application/x-www-form-urlencoded";
                // 30000 ms, so a status query waits up to 30 seconds, longer than the 5 s used by
                // the other control requests.
                httpItem.Timeout = 30000;
                httpItem.PostDataType = PostDataType.String;
                httpItem.Postdata = "jobID=" + jobid;
                // The setting defaults to "1", so HTTPS is used unless the configuration says
                // otherwise.
                string ssl = ConfHelper.GetConfValue("/configuration/Local/ssl","1");//启用ssl
                if (ssl == "1")
                {
                    httpItem.URL = httpItem.URL.Replace("http://", "https://");
                    LogHelper.Debug("启用ssl加密：" + httpItem.CerPath);
                }
                HttpResult httpResult = httpHelper.GetHtml(httpItem);
                LogHelper.Debug(string.Format("获取作业日志结束：{0} {1} {2} {3}", DateTime.Now - time, printerip, jobid, httpResult.Html));
                if (httpResult.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The body is expected to be XML for JobStatusModel; a null result from
                    // deserialization falls through to the failure result below.
                    result = XMLHelper.Deserialize<JobStatusModel>(httpResult.Html);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            // A non-200 reply, a null deserialization, and an exception all lead here, so the
            // caller always gets a model, with JobStatus Failed and 打印机错误 in these cases.
            result = new JobStatusModel();
            result.JobStatus = JobStatus.Failed;
            result.ReadableStatus = "打印机错误";
            return result;
        }
        #endregion

        #region 删除作业状态
        /// <summary>
        /// 删除作业状态
        /// </summary>
        /// <param name="jobid"></param>
        /// <param name="printerip"></param>
        /// <param name="time"> 次数 </param>
        public static void RemoveJobStatus(string jobid, string printerip, int time = 0)
        {
            try
            {
                DateTime time0 = DateTime.Now;
                LogHelper.Debug(string.Format("开始删除作业日志：{0} {1} {2}", time0, jobid, printerip));
                string url = "http://" + printerip + ":9100/lsp/removeJobStatus.php";
                HttpHelper httpHelper = new HttpHelper();
                HttpItem httpItem = new HttpItem();
                httpItem.URL = url;
                httpItem.Method = "POST";
                httpItem.ContentType = "application/x-www-form-urlencoded";
                httpItem.Timeout = 5000;
                httpItem.PostDataType = PostDataType.String;
                httpItem.Postdata = "jobID=" + jobid;
                string ssl = ConfHelper.GetConfValue("/configuration/Local/ssl", "1");//启用ssl
                if (ssl == "1")
                {
                    httpItem.URL = httpItem.URL.Replace("http://", "https://");
                    // With SSL on, the client certificate file client.pfx is taken from the
                    // application's base directory.
                    httpItem.CerPath = AppDomain.CurrentDomain.BaseDirectory + "client.pfx";
                    LogHelper.Debug("启用ssl加密：" + httpItem.CerPath);
                }
                HttpResult httpResult = httpHelper.GetHtml(httpItem);
                LogHelper.Debug(string.Format("删除作业日志结束：{0} {1} {2} {3}", DateTime.Now - time0, printerip, jobid, httpResult.Html));
                // Only a 200 reply whose body starts with 1001 counts as removed; any other reply,
                // like an exception, goes on to the retry below.
                if (httpResult.StatusCode == System.Net.HttpStatusCode.OK && httpResult.Html.StartsWith("1001"))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            // time counts failed attempts; after the third the removal is given up.
            time++;
            if (time >= 3)
            {
                return;
            }
            System.Threading.Thread.Sleep(1000*5);//失败后等待5s重新请求
            // Called with the default 0, the first failure makes time 1, and the method calls
            // itself after 5 s; the second makes it 2, and after another 5 s it tries a third
            // time. If that also fails, time becomes 3 and the method stops, having spent about 10
            // s waiting.
            RemoveJobStatus(jobid, printerip,time);
        }
        #endregion

        #region 打印测试页
        /// <summary>
        /// 打印测试页
        /// </summary>
        /// <param name="printerip"></param>
        public static void PrintTestPage(string printerip)
        {
            try
            {
                DateTime time0 = DateTime.Now;
                LogHelper.Debug(string.Format("开始打印测试页：{0} {1} ", time0, printerip));
                string url = "http://" + printerip + ":9100/lsp/printTestPage.php";
                HttpHelper httpHelper = new HttpHelper();
                HttpItem httpItem = new HttpItem();
                httpItem.URL = url;
                // The request is a plain GET to printTestPage.php with no body.
                httpItem.Method = "Get";
                httpItem.Timeout = 5000;
                string ssl = ConfHelper.GetConfValue("/configuration/Local/ssl", "1");//启用ssl
                if (ssl == "1")
                {
                    httpItem.URL = httpItem.URL.Replace("http://", "https://");
                    httpItem.CerPath = AppDomain.CurrentDomain.BaseDirectory + "client.pfx";
                    LogHelper.Debug("启用ssl加密：" + httpItem.CerPath);
                }
                HttpResult httpResult = httpHelper.GetHtml(httpItem);
                LogHelper.Debug(string.Format("打印测试页结束：{0} {1} {2} ", DateTime.Now - time0, printerip, httpResult.Html));
                // Success and failure end the same way: the outcome only goes to the log, and the
                // caller gets no result.
                if (httpResult.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion

        #region 取消作业
        /// <summary>
        /// 取消作业
        /// </summary>
        /// <param name="jobid"></param>
        /// <param name="printerip"></param>
        public static bool CancelJob(string jobid, string printerip)
        {
            try
            {
                DateTime time0 = DateTime.Now;
                LogHelper.Debug(string.Format("开始取消作业：{0} {1} {2}", time0, jobid, printerip));
                string url = "http://" + printerip + ":9100/lsp/cancelJob.php";
                HttpHelper httpHelper = new HttpHelper();
                HttpItem httpItem = new HttpItem();
                httpItem.URL = url;
                httpItem.Method = "POST";
                httpItem.ContentType = "application/x-www-form-urlencoded";
                httpItem.Timeout = 5000;
                // The job ID is sent as a form field, jobID=<id>.
                httpItem.Postdata = "jobID=" + jobid;
                string ssl = ConfHelper.GetConfValue("/configuration/Local/ssl", "1");//启用ssl
                if (ssl == "1")
                {
                    httpItem.URL = httpItem.URL.Replace("http://", "https://");
                    httpItem.CerPath = AppDomain.CurrentDomain.BaseDirectory + "client.pfx";
                    LogHelper.Debug("启用ssl加密：" + httpItem.CerPath);
                }
                HttpResult httpResult = httpHelper.GetHtml(httpItem);
                LogHelper.Debug(string.Format("作业取消结束：{0} {1} {2} {3}", DateTime.Now - time0, jobid, printerip, httpResult.Html));
                // True only for a 200 reply whose body starts with 1001.
                if (httpResult.StatusCode == System.Net.HttpStatusCode.OK && httpResult.Html.StartsWith("1001"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            // Any other reply, a non-200 status, or an exception gives false.
            return false;
        }
        #endregion
        
        #region 打印机长连接
        /// <summary>
        /// Every subfolder of the data folder is treated as one printer, and the folder's name is
        /// used as the host to poll.
        /// </summary>
        public static void PrinterConnection()
        {
            // Blocks forever. An exception in one pass is logged and the polling goes on with the
            // next pass.
            while (true)
            {
                try
                {
                    // The folder list is read again on each pass, so printers whose folders are
                    // added or removed are picked up at the next pass.
                    DirectoryInfo directoryInfo = new DirectoryInfo(SPSettings.DataFolderPath());
                    foreach (DirectoryInfo dInfo in directoryInfo.GetDirectories())
                    {
                        string url = "http://" + dInfo.Name + ":9100/lsp/listJobs.php";
                        HttpHelper httpHelper = new HttpHelper();
                        HttpItem httpItem = new HttpItem();
                        httpItem.URL = url;
                        httpItem.Method = "Get";
                        httpItem.ContentType = "text/html; charset=utf-8";
                        httpItem.Timeout = 5000;
                        // The SSL setting is read again for each folder on each pass, so a change
                        // to the configuration takes effect without a restart.
                        string ssl = ConfHelper.GetConfValue("/configuration/Local/ssl", "1");//启用ssl
                        if (ssl == "1")
                        {
                            httpItem.URL = httpItem.URL.Replace("http://", "https://");
                            httpItem.CerPath = AppDomain.CurrentDomain.BaseDirectory + "client.pfx";
                        }
                        HttpResult httpResult = httpHelper.GetHtml(httpItem);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
                // 60 * 1000 * 5 = 300000 ms, so each printer is polled about every five minutes
                // plus the time the requests take.
                System.Threading.Thread.Sleep(60*1000*5);         //睡眠5分钟     
            }
        }
        #endregion

        #region 获取打印机状态
        /// <summary>
        /// 获取打印机状态
        /// </summary>
        /// <param name="printerip"></param>
        public static string GetPrinterStates(string printerip)
        {
            try
            {
                DateTime time0 = DateTime.Now;
                LogHelper.Debug(string.Format("开始获取打印机状态：{0} {1}", time0, printerip));
                // The printer's status page is fetched with GET, and its body is returned
                // unchanged on success.
                string url = "http://" + printerip + ":9100/lsp/printerstatus.php";
                HttpHelper httpHelper = new HttpHelper();
                HttpItem httpItem = new HttpItem();
                httpItem.URL = url;
                httpItem.Method = "GET";
                httpItem.ContentType = "text/html; charset=utf-8";
                httpItem.Timeout = 5000;
                httpItem.PostDataType = PostDataType.String;
                string ssl = ConfHelper.GetConfValue("/configuration/Local/ssl", "1");//启用ssl
                if (ssl == "1")
                {
                    httpItem.URL = httpItem.URL.Replace("http://", "https://");
                }
                HttpResult httpResult = httpHelper.GetHtml(httpItem);
                LogHelper.Debug(string.Format("获取打印机状态结束：{0} {1} {2}", DateTime.Now - time0, printerip, httpResult.Html));
                // A 200 reply returns the printer's own text. Callers receive a string in every
                // case, so a failure is told apart only by these fixed messages.
                if (httpResult.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return httpResult.Html;
                }
                else
                {
                    // This message means the printer answered with a status other than 200.
                    return "连接打印机失败，请确认打印机是否联通";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            // This shorter message is reached only when an exception was thrown and logged.
            return "连接打印机失败";
        }
        #endregion
    }
}
