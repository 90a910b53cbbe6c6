/*
 * Frames requests as a 4-byte length header followed by a body of that many bytes, the same
 * framing SocketSendBase uses for replies. GetBodyLengthFromHeader reads the length, and the
 * SuperSocket base then passes the header and body to ResolveRequestInfo. ResolveRequestInfo
 * decodes GBK text, decrypts bodies that do not start with <Msg, and reads the message type from
 * the XML. That type becomes the request key, which the server uses to pick the command that
 * handles the request.
 */
using System;
using System.Text;
using SafePrinter.Tools;
using SuperSocket.Common;
using SuperSocket.Facility.Protocol;
using SuperSocket.SocketBase.Protocol;


namespace SOMS.SocketCore
{
    /// <summary>
    /// 四字节消息头接收过滤
    /// </summary>
    class FixedHeaderReceiveFilter : FixedHeaderReceiveFilter<SOMSRequestInfo>
    {
        /// <summary>
        /// 类的构造
        /// </summary>
        public FixedHeaderReceiveFilter() : base(4) { }

        protected override int GetBodyLengthFromHeader(byte[] header, int offset, int length)
        {
            try
            {
                // Copying into a fresh array lets BitConverter read from index 0. BitConverter
                // uses the machine's byte order, so on a little-endian host the header bytes 10 00
                // 00 00 mean a 16-byte body.
                byte[] lengthByte = new byte[4];
                Array.Copy(header, offset, lengthByte, 0, 4);
                int packageLength = BitConverter.ToInt32(lengthByte, 0);
                LogHelper.Debug("消息头定义的长度为：" + packageLength);
                // Negative lengths, and headers that throw in the catch below, are reported to the
                // base filter as 0 rather than passed on.
                if (packageLength < 0)
                {
                    LogHelper.Error("消息头定义的长度无效：" + packageLength);
                    return 0;
                }
                return packageLength;
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetBodyLengthFromHeader Error!!!");
                LogHelper.Error(ex);
                return 0;
            }
        }

        protected override SOMSRequestInfo ResolveRequestInfo(ArraySegment<byte> header, byte[] bodyBuffer, int offset, int length)
        {
            try
            {
                LogHelper.Info("开始接收消息");
                //1、判断是否需要解密
                bool isEncrypted = false;//判断是否是加密请求,需要返回加密结果
                byte[] bodyBytes = bodyBuffer.CloneRange(offset, length);
                string readString = Encoding.GetEncoding("gbk").GetString(bodyBytes);
                if (string.IsNullOrEmpty(readString))
                {
                    string errMsg = "消息为空或请求头格式错误";
                    LogHelper.Error(errMsg);
                    return new SOMSRequestInfo(isEncrypted, "", "", "消息为空或请求头格式错误！");
                }

                // A plaintext body must start with <Msg; anything else is taken as AES ciphertext,
                // and the flag makes SocketSendBase encrypt the reply.
                if (!readString.StartsWith("<Msg"))
                {
                    //消息不是以<Msg开头的需要解密
                    LogHelper.Info("消息不是以<Msg开头 开始解密");
                    readString = Encoding.GetEncoding("gbk").GetString(AESHelper.Decrypt(bodyBytes));
                    LogHelper.Debug("解密结果：" + readString);
                    isEncrypted = true;
                }
                if (readString.Length < 200)
                {
                    LogHelper.Info("接收到的消息体：" + readString);
                }



                //2、判断消息格式是否正确，获取MsgType
                string msgType = XMLHelper.GetMsgType(readString);
                // An empty type gives a request with an empty key whose error text sits in
                // ResultMsg, which HandleUnknownRequest sends unchanged when no command matches.
                if (string.IsNullOrEmpty(msgType))
                {
                    string errMsg = "无法解析出消息类型type";
                    LogHelper.Error(errMsg);
                    return new SOMSRequestInfo(isEncrypted, "", "", "无法解析出消息类型type");
                }

                SOMSRequestInfo resInfo = new SOMSRequestInfo(isEncrypted, msgType, readString, "");
                return resInfo;
            }
            catch (Exception ex)
            {
                LogHelper.Error("ResolveRequestInfo Error:" + ex.Message);
                LogHelper.Error(ex);
                // Exceptions, such as a failed decryption, produce the key ResolveRequestInfoError
                // with an empty body and result text.
                return new SOMSRequestInfo(false, "ResolveRequestInfoError", "", "");

            }
        }
    }
}
