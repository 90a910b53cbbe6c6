/*
 * Describes the per-printer conf.xml as XmlSerializer types: a configuration root holding the Secs
 * text, a Local block, a Barcode block with image and barcode settings, and a DB logging block.
 * Each constructor fills in defaults and creates its child objects, so a freshly built object is
 * complete. XmlSerializer runs the parameterless constructor before reading, so any element
 * missing from the file keeps its default rather than becoming null. PrinterInfo is a plain name
 * and IP pair used when listing installed printers.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SafePrinter.Core.Models
{	
	[XmlRoot(ElementName = "configuration")]
	public class PrinterConfXmlModel
	{
		/// <summary>
		/// Secs starts as an empty string and every child block is created here, so Local, Barcode
		/// and DB are non-null on a new instance.
		/// </summary>
		public PrinterConfXmlModel()
		{
			Local = new LocalModel();
			Secs = "";
			Barcode = new BarcodeModel();
			DB = new DBModel();
		}

		[XmlElement(ElementName = "Secs")]
		public String Secs { get; set; }

		[XmlElement(ElementName = "Local")]
		public LocalModel Local { get; set; }

		[XmlElement(ElementName = "Barcode")]
		public BarcodeModel Barcode { get; set; }

		[XmlElement(ElementName = "DB")]
		public DBModel DB { get; set; }
	}

	[XmlRoot(ElementName = "Local")]
	public class LocalModel
	{
		/// <summary>
		/// Has no attribute, so its element name is BarcodeType; PrinterSetting writes 0 here in
		/// every conf.xml it generates.
		/// </summary>
		public int BarcodeType { get; set; }
	}

	[XmlRoot(ElementName = "Barcode")]
	public class BarcodeModel
	{

		public BarcodeModel()
		{
			InsertBarcode = true;
			InsertBarcodeText = true;
			Imagesetting = new ImagesettingModel();
			Barcodesetting = new BarcodesettingModel();
		}

		/// <summary>
		/// InsertBarcode and InsertBarcodeText have no XmlElement attribute, so they map to
		/// elements named exactly as the properties, unlike the lowercase imagesetting and
		/// barcodesetting elements.
		/// </summary>
		public bool InsertBarcode { get; set; }

		[XmlElement(ElementName = "imagesetting")]
		public ImagesettingModel Imagesetting { get; set; }

		[XmlElement(ElementName = "barcodesetting")]
		public BarcodesettingModel Barcodesetting { get; set; }
		public bool InsertBarcodeText { get; set; }
	}

	public class DBModel
	{
		public DBModel()
		{
			DBType = 0;
			DBEnable = 0;
			LocalPath = "";
			ServerIP = "";
		}

		/// <summary>
		/// 日志保持类型 0本地 1网络
		/// </summary>
		[Description("日志保持类型 0本地 1网络")]
		public int DBType { get; set; }


		/// <summary>
		/// 是否保存日志 1保存  0不保存
		/// </summary>
		[Description("是否保存日志 1保存  0不保存")]
		public int DBEnable { get; set; }


		/// <summary>
		/// 本地日志路径
		/// </summary>
		[Description("本地日志路径")]
		public string LocalPath { get; set; }


		/// <summary>
		/// 服务器ip
		/// </summary>
		[Description("服务器ip")]
		public string ServerIP { get; set; }
	}

	public class ImagesettingModel
	{
		public ImagesettingModel()
		{
			// The template mixes %SEC% and %TIME% tokens with composite-format slots; {0:000} pads
			// an integer to three digits, so 7 becomes 007.
			imagecontent = "D-%SEC%-%TIME%-{0:000}-{1}";
			imagedepth = "topmost";
			imageposition = "rightbottom";
			imagemode = "prepage";
			shiftadjustmentx = "0";
			// Shift values are kept as text, here x 0 and y -0.5, so any numeric use has to parse
			// them.
			shiftadjustmenty = "-0.5";
		}

		public String imagecontent { get; set; }

		public String imagedepth { get; set; }

		public String imageposition { get; set; }

		public String imagemode { get; set; }

		public String shiftadjustmentx { get; set; }

		public String shiftadjustmenty { get; set; }
	}

	public class BarcodesettingModel
	{
		public BarcodesettingModel()
		{
			textcontent = "D-%SEC%-%TIME%-{0:000}-{1}";
			bartype = "two";
			bartextalignment = "bottomcenter";
			barorientation = "lefttoright";
			codetype2 = "pdf417";
			textfontfamliyname = "宋体";
			textfontstyle = "regular";
			aspectratio = "0.5";
			scaling = "1.4";
			textfontsize = "1.7";
		}

		public String textcontent { get; set; }


		/// <summary>
		/// 一维码none two
		/// </summary>
		public String bartype { get; set; }

		/// <summary>
		/// 只能bottomcenter
		/// </summary>
		public String bartextalignment { get; set; }

		/// <summary>
		/// 条码方向
		/// </summary>
		public String barorientation { get; set; }


		/// <summary>
		///  pdf417
		/// </summary>
		public String codetype2 { get; set; }


		/// <summary>
		/// 条码文字字体
		/// </summary>
		public String textfontfamliyname { get; set; }


		public String textfontstyle { get; set; }


		public String aspectratio { get; set; }


		public String scaling { get; set; }


		/// <summary>
		/// 条码文字大小
		/// </summary>
		public String textfontsize { get; set; }
	}

	public class PrinterInfo
	{
		/// <summary>
		/// GetPrinterList fills PrinterName with the queue name and PrinterIP with the queue's port
		/// name.
		/// </summary>
		public string PrinterName { get; set; }
		public string PrinterIP { get; set; }
	}
}
