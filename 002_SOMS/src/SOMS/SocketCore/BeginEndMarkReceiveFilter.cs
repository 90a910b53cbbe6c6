/*
 * Turns each frame found between the begin and end marks into a SOMSRequestInfo. The frame is read
 * as GBK text. A frame not starting with <Msg is treated as AES ciphertext and decrypted, and the
 * request is flagged as encrypted so that SocketSendBase encrypts the reply. Every frame that
 * decodes without error gets the key PrintJob.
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
    /// 增值税发票打印机协议：
    /// PJL 开头\u001B%-12345X@PJL
    /// PJL 结尾\u001B%-12345X
    /// </summary>
    class BeginEndMarkReceiveFilter : BeginEndMarkReceiveFilter<SOMSRequestInfo>
    {
        /// <summary>
        /// Both marks are plain ASCII, so the same bytes come out under the ASCII-compatible code
        /// pages that Encoding.Default returns.
        /// </summary>
        private static readonly byte[] BeginMark = Encoding.Default.GetBytes("\x1B" + "%-12345X@PJL");
        private static readonly byte[] EndMark = Encoding.Default.GetBytes("\x1B" + "%-12345X");

        public BeginEndMarkReceiveFilter() : base(BeginMark, EndMark) { }

        /// <summary>
        /// Processes the matched request.
        /// </summary>
        /// <param name="readBuffer">The read buffer.</param>
        /// <param name="offset">The matched offset.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        protected override SOMSRequestInfo ProcessMatchedRequest(byte[] readBuffer, int offset, int length)
        {
            try
            {
                // The frame is decoded here only to test for emptiness and the <Msg prefix. The
                // raw bytes are kept in bodyBytes so that they can be decrypted.
                string readString = Encoding.GetEncoding("gbk").GetString(readBuffer, offset, length);
                LogHelper.Info("开始接收消息");
                //1、判断是否需要解密
                bool isEncrypted = false;//判断是否是加密请求,需要返回加密结果
                byte[] bodyBytes = readBuffer.CloneRange(offset, length);
                if (string.IsNullOrEmpty(readString))
                {
                    string errMsg = "消息为空或请求头格式错误";
                    LogHelper.Error(errMsg);
                    return new SOMSRequestInfo(isEncrypted, "", "", "消息为空或请求头格式错误！");
                }

                if (!readString.StartsWith("<Msg"))
                {
                    //消息不是以<Msg开头的需要解密
                    LogHelper.Info("消息不是以<Msg开头 开始解密");
                    // The whole matched range is decrypted as one ciphertext, and its GBK text
                    // replaces the first decoding.
                    readString = Encoding.GetEncoding("gbk").GetString(AESHelper.Decrypt(bodyBytes));
                    LogHelper.Debug("解密结果：" + readString);
                    isEncrypted = true;
                }
                // Bodies are logged in full only when they are under 200 characters.
                if (readString.Length < 200)
                {
                    LogHelper.Info("接收到的消息体：" + readString);
                }



                //2、判断消息格式是否正确，获取MsgType
                string msgType = "PrintJob";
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
                // Any exception, such as a failed decryption, yields the key
                // ResolveRequestInfoError with an empty body and result message, not flagged as
                // encrypted.
                return new SOMSRequestInfo(false, "ResolveRequestInfoError", "", "");

            }
        }
    }
}
