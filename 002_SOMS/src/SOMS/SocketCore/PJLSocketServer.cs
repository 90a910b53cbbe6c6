/*
 * A SuperSocket AppServer whose connections are SOMSSocketSession sessions, with incoming bytes
 * framed into SOMSRequestInfo messages by a BeginEndMarkReceiveFilter.
 */
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Protocol;

namespace SOMS.SocketCore
{
    /// <summary>
    /// PJL协议打印作业 - 服务端，消息以BeginEndMarkReceiveFilter分帧
    /// </summary>
    class PJLSocketServer : AppServer<SOMSSocketSession, SOMSRequestInfo>
    {
        public PJLSocketServer()
            : base(new DefaultReceiveFilterFactory<BeginEndMarkReceiveFilter, SOMSRequestInfo>())
        {
        }
    }
}
