using System.Xml.Serialization;

namespace SafePrinter.Core.Models
{
    /// <summary>
    /// Deserialized from a "JobInfo" root element. Collate, Color and Duplex stay as strings
    /// because their values arrive as text, not flags; Copies and PageCount must parse as integers
    /// or deserialization fails.
    /// </summary>
    [XmlRoot(ElementName = "JobInfo")]
    public class PCLParserInfoModel
    {
        #region 文档作业



        /// <summary>
        /// 电子分页、不分页
        /// </summary>
        public string Collate { get; set; }

        /// <summary>
        /// 彩色or单色
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// 输出份数；
        /// </summary>
        public int Copies { get; set; }

        /// <summary>
        /// 打印机对应的驱动程序
        /// </summary>
        public string DriverName { get; set; }

        /// <summary>
        /// 是否双面打印
        /// </summary>
        public string Duplex { get; set; }


        /// <summary>
        /// 实际打印总页数；
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// MediaSize
        /// </summary>
        public string MediaSize { get; set; }

        #endregion
    }
}
