/*
 * Sends a reply as a 4-byte length header followed by the GBK-encoded ResultMsg, AES-encrypted
 * when the request arrived encrypted. Send errors are logged and not rethrown.
 */
using System;
using System.Text;
using SafePrinter.Tools;

namespace SOMS.SocketCore
{
    public static class SocketSendBase
    {
        public static void Send(SOMSSocketSession session, SOMSRequestInfo requestInfo)
        {
            try
            {
                LogHelper.Info("返回消息，客户端：" + session.RemoteEndPoint + "，消息内容：" + requestInfo.ResultMsg);
                byte[] sendMsg;
                // Only the unencrypted path trims whitespace from the text before encoding it.
                if (requestInfo.IsEncrypted)
                {
                    sendMsg = AESHelper.Encrypt(Encoding.GetEncoding("gbk").GetBytes(requestInfo.ResultMsg));
                }
                else
                {
                    sendMsg = Encoding.GetEncoding("gbk").GetBytes(requestInfo.ResultMsg.Trim());
                }
                // The length counts the bytes after encryption. For a plain reply of OK the
                // payload is 2 bytes, and on a little-endian host the header is 02 00 00 00.
                var lengthByte = BitConverter.GetBytes(sendMsg.Length);
                session.Send(lengthByte, 0, 4);
                session.Send(sendMsg, 0, sendMsg.Length);
            }
            catch (Exception ex)
            {
                LogHelper.Error(String.Format("Socket Send Error!连接客户端:{0}.消息体:{1} ", session.RemoteEndPoint, requestInfo.ResultMsg));
                LogHelper.Error(ex);
            }
        }
    }
}
