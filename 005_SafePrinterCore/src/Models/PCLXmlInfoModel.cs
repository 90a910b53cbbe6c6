using System;
using System.Xml.Serialization;

namespace SafePrinter.Core.Models
{
	/// <summary>
	/// Job attributes read from an "Attribute" root element, describing the client host, the print
	/// server queue and the processed file. Properties absent from the XML keep their constructor
	/// defaults.
	/// </summary>
	[XmlRoot(ElementName = "Attribute")]
	public class PCLXmlInfoModel
	{
		/// <summary>
		/// Defaults apply only when the XML omits the elements: ShowBarType 3 and Use "自用". Any
		/// value present in the document overrides them.
		/// </summary>
		public PCLXmlInfoModel()
		{
			ShowBarType = 3;
			Use = "自用";
		}

		/// <summary>
		/// 作业ID
		/// </summary>
		public String JobID { get; set; }

		/// <summary>
		/// 用户ID
		/// </summary>
		public String UserID { get; set; }

		/// <summary>
		/// 桌面客户端主机的Job
		/// </summary>
		public String CJobID { get; set; }

		/// <summary>
		/// 客户端主机IP地址
		/// </summary>
		public String IPAddr { get; set; }

		/// <summary>
		/// 客户端主机工作组
		/// </summary>
		public String WorkGroup { get; set; }

		/// <summary>
		/// 客户端主机名称
		/// </summary>
		public String ComputerName { get; set; }

		/// <summary>
		/// 用户所属Domain名称
		/// </summary>
		public String Domain { get; set; }

		/// <summary>
		/// 域用户名
		/// </summary>
		public String DomainAccount { get; set; }

		/// <summary>
		/// 打印管理主机名称
		/// </summary>
		public String PrintServer { get; set; }

		/// <summary>
		/// 打印管理主机用户名
		/// </summary>
		public String PrintServerAccount { get; set; }

		/// <summary>
		/// 打印管理主机的打印队列名称;
		/// </summary>
		public String JPrinterName { get; set; }

		/// <summary>
		/// 客户端打印机对应的驱动名
		/// </summary>
		public String DriverName { get; set; }

		/// <summary>
		/// 客户端本次打印使用的打印机端口
		/// </summary>
		public String PortName { get; set; }

		/// <summary>
		/// 作业文件名
		/// </summary>
		public String FileName { get; set; }

		/// <summary>
		/// 纸张大小
		/// </summary>
		public String PaperSize { get; set; }

		/// <summary>
		/// 文件总页数
		/// </summary>
		public int Pages { get; set; }

		/// <summary>
		/// 作业打印份数
		/// </summary>
		public int Copies { get; set; }

		/// <summary>
		/// 双面单面打印,1单面 2双面
		/// </summary>
		public String Duplex { get; set; }

		/// <summary>
		/// 彩色or单色
		/// </summary>
		public String Color { get; set; }

		/// <summary>
		/// 电子分页、不分页
		/// </summary>
		public String Collate { get; set; }

		/// <summary>
		/// 加密后文件的在文件服务器上的存储路径
		/// </summary>
		public String ProcessedFileName { get; set; }

		/// <summary>
		/// 加密后文件的大小
		/// </summary>
		public String ProcessedFileSize { get; set; }

		/// <summary>
		/// 作业上传时间
		/// </summary>
		public String ProcessedFileTime { get; set; }

		/// <summary>
		/// 文件校验码
		/// </summary>
		public String CheckBit { get; set; }

		/// <summary>
		/// 密级标签
		/// </summary>
		public String Sec { get; set; }

		/// <summary>
		/// 条码类型
		/// </summary>
		public int ShowBarType { get; set; }

		/// <summary>
		/// 是否显示条码文本
		/// </summary>
		public int ShowBarTxt { get; set; }

		/// <summary>
		/// 提示信息
		/// </summary>
		public String Tip { get; set; }

		/// <summary>
		/// 用途标志
		/// </summary>
		public String Use { get; set; }

		/// <summary>
		/// 页码模式
		/// </summary>
		public String imageMode { get; set; }

		/// <summary>
		/// 打印纸型
		/// </summary>
		public string MediaSize { get; set; }

		/// <summary>
		/// 接口模式
		/// </summary>
		public string HostInterface { get; set; }

	}
}
