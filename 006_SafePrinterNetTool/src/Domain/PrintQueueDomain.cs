/*
 * Asks a printer to clear its print queue with a GET to its clear page on port 9100, treating an
 * HTTP 200 reply as success.
 */
using System.Net;
using SafePrinter.Tools;

namespace SafePrinter.NetTool.Domain
{
    public class PrintQueueDomain
    {
        /// <summary>
        /// 清空打印机打印队列
        /// </summary>
        public static bool Clear(string printerIP)
        {
            HttpHelper http = new HttpHelper();
            int port = 9100;
            string url = "http://" + printerIP + ":" + port + "/lsp/clear.php";

            HttpItem item = new HttpItem { URL = url, Method = "GET", Timeout = 5000 };

            HttpResult result = http.GetHtml(item);

            // Any status other than 200 returns false; the reply body is not checked.
            return result.StatusCode == HttpStatusCode.OK;
        }
    }
}
