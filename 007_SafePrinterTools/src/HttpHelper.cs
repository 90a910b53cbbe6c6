/*
 * Sends one HTTP request described by an HttpItem and returns the reply's status code and its body
 * as text. GetHtml builds the HttpWebRequest and attaches a client certificate when CerPath is
 * set. It writes the body from GetPostBytes and reads the reply through ReadResponse, which it
 * also uses for error replies caught as WebException. GetPostBytes sends Postdata as a plain
 * encoded string, or, for PostDataType.FilePath, assembles a multipart/form-data body. Any other
 * failure is logged and its message placed in Html, with StatusCode left at its default.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SafePrinter.Tools
{
    /// <summary>
    /// Http请求参数
    /// </summary>
    public class HttpItem
    {
        /// <summary>
        /// Defaults are a GET request with a 100000 ms (100 s) timeout.
        /// </summary>
        public HttpItem()
        {
            Method = "GET";
            Timeout = 100000;
        }

        public string URL { get; set; }

        public string Method { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// 超时时间（毫秒）
        /// </summary>
        public int Timeout { get; set; }

        public PostDataType PostDataType { get; set; }

        public string Postdata { get; set; }

        /// <summary>
        /// 上传文件的内容，为空时读取PostfilePath
        /// </summary>
        public byte[] PostdataByte { get; set; }

        public Encoding PostEncoding { get; set; }

        /// <summary>
        /// 返回内容的编码
        /// </summary>
        public Encoding Encoding { get; set; }

        public string Boundary { get; set; }

        public string PostfilePath { get; set; }

        public NameValueCollection Postvalues { get; set; }

        /// <summary>
        /// 客户端证书路径
        /// </summary>
        public string CerPath { get; set; }
    }

    /// <summary>
    /// Http返回结果；没有收到回复时StatusCode不是OK
    /// </summary>
    public class HttpResult
    {
        public HttpStatusCode StatusCode { get; set; }

        public string Html { get; set; }
    }

    public class HttpHelper
    {
        /// <summary>
        /// 发送请求并读取回复；错误状态的回复也返回其状态和内容
        /// </summary>
        public HttpResult GetHtml(HttpItem item)
        {
            HttpResult result = new HttpResult();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.URL);
                // Upper-cased so that a method given as "post" is sent as POST.
                request.Method = item.Method.ToUpper();
                request.ContentType = item.ContentType;
                request.Timeout = item.Timeout;
                // The same value also limits each read and write on the request and response
                // streams, not only the wait for the response.
                request.ReadWriteTimeout = item.Timeout;
                if (!string.IsNullOrEmpty(item.CerPath))
                {
                    request.ClientCertificates.Add(new X509Certificate2(item.CerPath));
                }
                byte[] body = GetPostBytes(item);
                // A null body (no Postdata, and not FilePath) skips ContentLength and the request
                // stream, as a GET needs.
                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    ReadResponse(response, item, result);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                {
                    ReadResponse(response, item, result);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Http请求失败：" + item.URL + " " + ex.Message);
                result.Html = ex.Message;
            }
            return result;
        }

        private static void ReadResponse(HttpWebResponse response, HttpItem item, HttpResult result)
        {
            result.StatusCode = response.StatusCode;
            // The reply is decoded with item.Encoding, or UTF-8 when that is null; the response's
            // own charset is not consulted.
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), item.Encoding ?? Encoding.UTF8))
            {
                result.Html = reader.ReadToEnd();
            }
        }

        /// <summary>
        /// String: Postdata；FilePath: multipart/form-data，先是Postvalues的每个字段，再是以文件名命名的文件部分
        /// </summary>
        private static byte[] GetPostBytes(HttpItem item)
        {
            Encoding encoding = item.PostEncoding ?? Encoding.UTF8;
            if (item.PostDataType != PostDataType.FilePath)
            {
                // Every type other than FilePath sends Postdata as the whole body, encoded with
                // PostEncoding or UTF-8; a null Postdata gives no body.
                return item.Postdata == null ? null : encoding.GetBytes(item.Postdata);
            }
            StringBuilder head = new StringBuilder();
            if (item.Postvalues != null)
            {
                foreach (string key in item.Postvalues.Keys)
                {
                    // Each field becomes "--boundary", a Content-Disposition line naming the key,
                    // a blank line, the value and a CRLF.
                    head.Append("--" + item.Boundary + "\r\nContent-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + item.Postvalues[key] + "\r\n");
                }
            }
            // Keeps the text after the last '\' or '/', so "C:\jobs\a.pcl" gives "a.pcl"; with no
            // separator, LastIndexOfAny returns -1 and the whole path is used.
            string fileName = item.PostfilePath.Substring(item.PostfilePath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            head.Append("--" + item.Boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            // PostdataByte takes priority over reading the file, but PostfilePath is still needed
            // above for the part's file name.
            byte[] file = item.PostdataByte ?? File.ReadAllBytes(item.PostfilePath);
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] headBytes = encoding.GetBytes(head.ToString());
                // The leading CRLF ends the file content, and "--" after the boundary closes the
                // multipart body; item.ContentType must name this same Boundary for the server to
                // split the parts.
                byte[] tailBytes = encoding.GetBytes("\r\n--" + item.Boundary + "--\r\n");
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(file, 0, file.Length);
                stream.Write(tailBytes, 0, tailBytes.Length);
                return stream.ToArray();
            }
        }
    }
}
