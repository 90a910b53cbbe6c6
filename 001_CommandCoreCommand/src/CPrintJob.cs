/*
 * Answers a print job request by sending the same request object straight back through
 * SocketSendBase.Send, without reading or changing it. If that send throws, the exception is
 * logged and a second send carries its message. PrintJobResultModel is a reply shape with a result
 * code, a message and a fixed type tag.
 */
using System;
using SOMS.SocketCore;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Command;
using SafePrinter.Core.Service;

using SafePrinter.Tools;
using System.Xml;
using System.Xml.Serialization;

namespace CommandCore.Command
{
    public class PrintJob : CommandBase<SOMSSocketSession, SOMSRequestInfo>
    {
        public override void ExecuteCommand(SOMSSocketSession session, SOMSRequestInfo requestInfo)
        {
            try
            {              
                SocketSendBase.Send(session, requestInfo);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                requestInfo.ResultMsg = ex.Message;
                SocketSendBase.Send(session, requestInfo);
            }
        }
    }

    [XmlRoot("Msg")]
    public class PrintJobResultModel : MsgBaseModel
    {
        [XmlElement]
        public int result { get; set;}
        [XmlElement]
        public string msg { get; set; }
        public PrintJobResultModel()
            : base()
        {
            this.type = "PrintJob";
        }
    }
}
