using System;

namespace SafePrinter.Core.Domain
{
    /// <summary>
    /// One finished print job as stored in the log database, keyed by GUID. PageCount, Copies and
    /// ActualTotalPages are kept separately, so ActualTotalPages is not recomputed here from the
    /// other two. Color and Duplex are booleans here, while the XML job models carry them as
    /// strings, so a conversion sits between the two. JobInfo holds the job description text as one
    /// string, apart from the separate columns.
    /// </summary>
    public class R_JobInfo
    {
        /// <summary>
        /// 作业ID；Job
        /// </summary>
        public Guid GUID { get; set; }

        /// <summary>
        /// 作业类型；Document；Photo ；Copy；
        /// </summary>
        public int JobType { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string JobName { get; set; }

        /// <summary>
        /// 制作人；
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 部门；
        /// </summary>
        public string DepName { get; set; }

        /// <summary>
        /// 接收单位；
        /// </summary>
        public string CNName { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 条码文本
        /// </summary>
        public string BarcodeText { get; set; }

        /// <summary>
        /// 密级方向名称；
        /// </summary>
        public string DirectionName { get; set; }

        /// <summary>
        /// 密级名称
        /// </summary>
        public string SecLevelName { get; set; }

        /// <summary>
        /// 用途名称
        /// </summary>
        public string UseName { get; set; }

        /// <summary>
        /// 制表时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 登记时间
        /// </summary>
        public DateTime JobDoneTime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// 输出页数；
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// 输出份数；
        /// </summary>
        public int Copies { get; set; }

        /// <summary>
        /// 总共页数；
        /// </summary>
        public int ActualTotalPages { get; set; }

        /// <summary>
        /// 打印机控制器
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// 打印机IP
        /// </summary>
        public string DeviceIP { get; set; }

        /// <summary>
        /// 打印机ID
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// 是否彩色打印
        /// </summary>
        public bool Color { get; set; }

        /// <summary>
        /// 打印纸型
        /// </summary>
        public string MediaType { get; set; }

        /// <summary>
        /// 是否双面打印
        /// </summary>
        public bool Duplex { get; set; }

        /// <summary>
        /// 客户端主机IP
        /// </summary>
        public string ClientIP { get; set; }

        /// <summary>
        /// 客户端主机名称
        /// </summary>
        public string ClientName { get; set; }

        /// <summary>
        /// 输出结果；
        /// </summary>
        public int Result { get; set; }

        /// <summary>
        /// 作业信息；GB/T28400-2012
        /// </summary>
        public string JobInfo { get; set; }
    }
}
