/*
 * Handles per-connection events. It logs session start and close, and turns each request with no
 * matching command and each unhandled exception into a reply sent through SocketSendBase, using
 * the same length-prefixed framing.
 */
using System;
using SafePrinter.Tools;
using SuperSocket.Common;
using SuperSocket.Facility.Protocol;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Protocol;
using SuperSocket.SocketEngine.Configuration;

namespace SOMS.SocketCore
{
    public class SOMSSocketSession : AppSession<SOMSSocketSession, SOMSRequestInfo>
    {
        protected override void OnSessionStarted()
        {
            Logger.Info("OnSessionStarted: " + RemoteEndPoint);
        }

        /// <summary>
        /// Reached when no command matches the request key, which includes the error requests built
        /// by the receive filters. A message they already set is kept; otherwise the reply echoes
        /// the received body.
        /// </summary>
        protected override void HandleUnknownRequest(SOMSRequestInfo requestInfo)
        {
            Logger.Info("HandleUnknownRequest: " + RemoteEndPoint);
            if (string.IsNullOrEmpty(requestInfo.ResultMsg))
            {
                requestInfo.ResultMsg = "无法识别的type类型。接收到的数据为：" + requestInfo.Body;
            }
            Logger.Error("Unknow request:" + requestInfo.Key + " " + requestInfo.Body);
            SocketSendBase.Send(this, requestInfo);

        }

        protected override void HandleException(Exception e)
        {
            Logger.Error("HandleException: " + RemoteEndPoint);
            Logger.Error("HandleException:" + e.Message);
            Logger.Error(e);
            // Framed like every other reply; the request, and so its encryption, is not known here.
            SocketSendBase.Send(this, new SOMSRequestInfo(false, "", "", string.Format("Application error: {0}", e.Message)));
        }

        /// <summary>
        /// Only logs here; the closing itself is left to the base class.
        /// </summary>
        protected override void OnSessionClosed(CloseReason reason)
        {
            Logger.Info("OnSessionClosed: " + RemoteEndPoint);
            base.OnSessionClosed(reason);
        }
    }
}
