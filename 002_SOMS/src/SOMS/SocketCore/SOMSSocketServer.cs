/*
 * Hosts the socket service as a SuperSocket AppServer whose sessions are SOMSSocketSession and
 * whose requests are SOMSRequestInfo.
 */
using SafePrinter.Tools;
using SuperSocket.Common;
using SuperSocket.Facility.Protocol;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Protocol;
using SuperSocket.SocketEngine.Configuration;


namespace SOMS.SocketCore
{
    /// <summary>
    /// 数码打印机打印解决方案 - 服务端
    /// </summary>
    class SOMSSocketServer : AppServer<SOMSSocketSession, SOMSRequestInfo>
    {

        /// <summary>
        /// The default factory creates a new FixedHeaderReceiveFilter for each connection, so each
        /// session parses length-prefixed messages with its own filter state.
        /// </summary>
        public SOMSSocketServer()
            : base(new DefaultReceiveFilterFactory<FixedHeaderReceiveFilter, SOMSRequestInfo>())
        {
        }

        protected override bool Setup(IRootConfig rootConfig, IServerConfig config)
        {
            return base.Setup(rootConfig, config);
        }

        protected override void OnStarted()
        {
            base.OnStarted();
        }

        protected override void OnStopped()
        {
            base.OnStopped();
        }
    }
}
