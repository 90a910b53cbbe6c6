using System.Xml.Serialization;

namespace SafePrinter.Client.Services
{
    /// <summary>
    /// Job and device state read as XML with root "Status"; JobStatus is the field the polling loop
    /// acts on and holds its final values Completed, Cancelled and Failed.
    /// </summary>
    [XmlRoot(ElementName = "Status")]
    public class JobStatusModel
    {
        /// <summary>
        /// 作业状态
        /// 表示一个打印作业的生命周期中的某一阶段，如：Queueing，Printing，Failed等
        /// </summary>
        public JobStatus JobStatus { get; set; }
        /// <summary>
        /// 打印机设备状态
        /// 表示定义了打印机可以进入的操作条件。如：Completed，Illegal，Offline，Online，Restarting，Stopped等
        /// </summary>
        public string DeviceStatus { get; set; }
        /// <summary>
        /// 打印机打印状态
        /// 是对打印机真实状态的定义，代表打印机当前的工作状态。如：Power On，Idle，Busy，Off line等
        /// </summary>
        public string PrintStatus { get; set; }
        /// <summary>
        /// 打印机故障代码，def->30002
        /// 公共字段，为具体的错误代码信息。例如，当打印作业失败时，该字段返回具体的错误代码，如：具体的错误代码：30002
        /// </summary>
        public string PrintErrorCode { get; set; }
        /// <summary>
        /// 打印机状态描述
        /// 给用户的提示信息。
        /// </summary>
        public string ReadableStatus { get; set; }
    }
}
