/*
 * Holds one print job's data while it is handled: its file paths, parsed XML and printer
 * configuration, the client's user, department and company, encryption settings, barcode and
 * outcome. Program.StartJob creates the model with the spool XML path, a new GUID and the creation
 * time. It then reads JobProcessState between steps: it sends the job to the printer only when the
 * state is JobDataReady, and polls for the job's status only when it is SendOK.
 */
using System;
using SafePrinter.Core.Models;

namespace SafePrinter.Client.Models
{
    /// <summary>
    /// 打印作业数据
    /// </summary>
    public class PrintJobModel
    {
        /// <summary>
        /// 作业XML文件路径
        /// </summary>
        public string JobXmlFilePath { get; set; }

        /// <summary>
        /// 作业PCL文件路径
        /// </summary>
        public string JobPclFilePath { get; set; }

        public PCLXmlInfoModel PCLXmlInfo { get; set; }

        /// <summary>
        /// 打印机配置
        /// </summary>
        public PrinterConfXmlModel PrinterConf { get; set; }

        /// <summary>
        /// Until a handler sets this, it is JobDataError, the first member with value 0, so an
        /// untouched job never passes StartJob's JobDataReady check.
        /// </summary>
        public JobProcessState JobProcessState { get; set; }

        /// <summary>
        /// Normal, value 0, is the value until something marks the job PrintCancel.
        /// </summary>
        public JobState JobState { get; set; }

        /// <summary>
        /// 作业结果 1成功 0失败
        /// </summary>
        public int JobResult { get; set; }

        public string JobResultInfo { get; set; }

        public string JobName { get; set; }

        public string JobID { get; set; }

        /// <summary>
        /// Guid.Empty until set; StartJob assigns Guid.NewGuid() when it builds the model.
        /// </summary>
        public Guid GUID { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime OperateTime { get; set; }

        public string ClientUserName { get; set; }

        public string ClientDepName { get; set; }

        public string ClientCompany { get; set; }

        /// <summary>
        /// 加密方式，如aesecb
        /// </summary>
        public string Encryption { get; set; }

        /// <summary>
        /// 是否启用ssl，1启用
        /// </summary>
        public string SSL { get; set; }

        public string Barcode { get; set; }

        public string BarcodeText { get; set; }
    }

    /// <summary>
    /// 作业处理状态
    /// </summary>
    public enum JobProcessState
    {
        JobDataError,
        FormCancel,
        JobDataEventset,
        JobDataReady,
        PrintCancel,
        SendOK,
        SendError,
        Printing,
        PrintOK,
        PrintError
    }

    /// <summary>
    /// 本地标记的作业状态
    /// </summary>
    public enum JobState
    {
        Normal,
        PrintCancel
    }
}
