using System;

namespace SafePrinter.Core.Domain
{
    /// <summary>
    /// One barcode placed on one page of one copy of a job; JobID ties it to R_JobInfo.GUID.
    /// </summary>
    public class R_JobBarcode
	{
        /// <summary>
        /// 数据库记录ID列
        /// </summary>
        public int ID { get; set; }

		/// <summary>
		/// 作业ID
		/// </summary>
		public Guid JobID { get; set; }

		/// <summary>
		/// 份数
		/// </summary>
		public int CopyNo { get; set; }

		/// <summary>
		/// 页码
		/// </summary>
		public int PageNo { get; set; }

		/// <summary>
		/// 条码原始内容
		/// </summary>
		public string Barcode { get; set; }

		/// <summary>
		/// 条码可阅读文本内容
		/// </summary>
		public string BarcodeText { get; set; }

		/// <summary>
		/// 条码类型
		/// </summary>
		public int BarcodeType { get; set; }
	}
}
