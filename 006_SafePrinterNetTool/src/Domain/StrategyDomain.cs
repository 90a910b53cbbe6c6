/*
 * Builds an XML authentication strategy that lists allowed IPs, then sends it to a printer's
 * config page on port 9100, AES-encrypted, Base64-encoded and URL-encoded. CreateIPWhiteListXML
 * produces the string that UploadStrategies takes as input. The two share no state, so the caller
 * passes the XML between them. An upload succeeds only when the printer returns HTTP 200 and a
 * body ending in 1001.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Web;
using SafePrinter.Tools;
using SafePrinter.NetTool.Models;

namespace SafePrinter.NetTool.Domain
{
    public class StrategyDomain
    {
        /// <summary>
        /// 生成策略字符串
        /// </summary>
        /// <param name="ips"></param>
        public static string CreateIPWhiteListXML(List<string> ips)
        {
            StrategiesModel sm = new StrategiesModel();
            sm.Strategies = new List<Strategy>();
            Strategy item = new Strategy();
            item.Type = "Auth";
            // An empty list sets AuthType to None instead of IP, and the whitelist IP stays unset.
            item.AuthType = ips.Count > 0 ? "IP" : "None";
            item.WhiteList = new StrategyInfo();
            item.WhiteList.User = "";
            item.WhiteList.IPMAC = "";
            item.WhiteList.Card = "";
            foreach (string ip in ips)
            {
                // IPs are joined with semicolons, so [a, b, c] gives "a;b;c". A leading empty
                // string leaves IP empty, so the next entry replaces it instead of being appended.
                if (string.IsNullOrEmpty(item.WhiteList.IP))
                {
                    item.WhiteList.IP = ip;
                }
                else
                {
                    item.WhiteList.IP = string.Join(";", item.WhiteList.IP, ip);
                }
            }
            item.BlackList = new StrategyInfo();
            item.BlackList.User = "";
            item.BlackList.IP = "";
            item.BlackList.IPMAC = "";
            item.BlackList.Card = "";
            sm.Strategies.Add(item);
            return XMLHelper.Serializer<StrategiesModel>(sm);
        }

        /// <summary>
        /// 上传安全认证策略配置信息
        /// </summary>
        public static bool UploadStrategies(string strategies, string printerIP)
        {
            try
            {
                //1、配置安全认证策略
                HttpHelper http = new HttpHelper();
                int port = 9100;
                string url = "http://" + printerIP + ":" + port + "/lsp/config-strategies.php";

                //使用AES算法加密
                var strategiesdata = AESHelper.Encrypt(Encoding.UTF8.GetBytes(strategies));
                string base64 = Convert.ToBase64String(strategiesdata);
                //对数据字符串进行url编码
                string base64encode = HttpUtility.UrlEncode(base64);

                HttpItem item = new HttpItem
                {
                    URL = url,
                    Method = "POST",
                    ContentType = "application/x-www-form-urlencoded",
                    Postdata = "strategies=" + base64encode,
                    PostEncoding = Encoding.UTF8,
                    Timeout = 1000 * 30
                };
                LogHelper.Info("发送安全认证策略配置信息：" + strategies);
                HttpResult result = http.GetHtml(item);

                //check
                if (result.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
                // Besides HTTP 200, the body must end with 1001. Otherwise the upload counts as
                // failed and the reply is not logged.
                if (!result.Html.EndsWith("1001"))
                {
                    return false;
                }
                LogHelper.Info("发送安全认证策略配置信息的执行结果：" + result.Html);
            }
            catch (Exception ex)
            {
                // Any exception, from encryption or from the request, is logged and reported as
                // false.
                LogHelper.Error(ex);
                return false;
            }
            return true;
        }
    }
}
