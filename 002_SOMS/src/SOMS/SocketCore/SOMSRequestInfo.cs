/*
 * Carries one decoded request from a receive filter to the session. Key selects the command, Body
 * holds the decrypted message text, IsEncrypted decides whether the reply is AES-encrypted, and
 * ResultMsg is the text that SocketSendBase sends back.
 */
using SuperSocket.SocketBase.Protocol;

namespace SOMS.SocketCore
{
    public class SOMSRequestInfo : IRequestInfo
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 消息是否需要加密
        /// </summary>
        public bool IsEncrypted { get; set; }


        /// <summary>
        /// 业务消息体
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public string ResultMsg { get; set; }


        #region 构造函数
        /// <summary>
        /// ResultMsg stays null here, which HandleUnknownRequest treats as empty.
        /// </summary>
        public SOMSRequestInfo(bool isEncrypted, string key, string body)
        {
            IsEncrypted = isEncrypted;
            Key = key;
            Body = body;
        }
        public SOMSRequestInfo(bool isEncrypted, string key, string body, string resultMsg)
        {
            IsEncrypted = isEncrypted;
            Key = key;
            Body = body;
            ResultMsg = resultMsg;
        }
        #endregion
    }
}
