/*
 * Prepares one print job from its spool files, optionally embeds barcodes into the PCL data, sends
 * it to a network printer and polls the printer for the outcome. All methods read and update one
 * shared PrintJobModel, and every state change is reported by raising JobDataChange with that
 * model. JobFileDataTask must run first: it deserializes the job XML, validates the printer
 * address and per-printer configuration, reads user and encryption settings from conf.xml, and
 * sets the JobID. When barcodes are configured, it calls InsertBarcodePCL, which renders one image
 * per page of every copy with Pdf417Bmp.exe and merges them into the PCL file with PRN2BMP.exe.
 * SendFileToPrinter then optionally encrypts and sends the file and deletes the spool files, and
 * JobQuery polls the job status by JobID until it finishes or times out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using SafePrinter.Client.Models;
using SafePrinter.Common;
using SafePrinter.Core.Domain;
using SafePrinter.Core.Models;
using SafePrinter.Tools;

namespace SafePrinter.Client.Services
{
    /// <summary>
    /// Each instance works on the single job model given to its constructor, and none of its
    /// methods creates a second model.
    /// </summary>
    public class JobDataHandler
    {


        /// <summary>
        /// 作业数据
        /// </summary>
        public PrintJobModel printJobModel;


        /// <summary>
        /// Subscribers receive the job model itself, not a snapshot, so later changes to the model
        /// are visible through the same reference.
        /// </summary>
        public delegate void JobDataChangeHandler(PrintJobModel args);

        /// <summary>
        /// Raised after each state change; subscribers read JobProcessState, JobResult and
        /// JobResultInfo from the argument.
        /// </summary>
        public event JobDataChangeHandler JobDataChange;//定义一个委托事件       


        /// <summary>
        /// 作业数据改变通知
        /// </summary>
        /// <param name="args"></param>
        public void OnDataChange(PrintJobModel args)
        {
            // With no subscriber the notification is simply dropped, and no exception is thrown.
            if (this.JobDataChange != null)
            {
                this.JobDataChange(args);
            }
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_printJobModel"></param>
        public JobDataHandler(PrintJobModel _printJobModel)
        {
            // The model is kept by reference, so the caller sees every change made here.
            this.printJobModel = _printJobModel;
        }


        /// <summary>
        /// 读取作业信息，并对作业进行预处理，检查条码，事件集等
        /// </summary>
        public void JobFileDataTask()
        {
            // Any exception below, including one from the barcode dialog or conf.xml, marks the
            // job JobDataError and logs it. JobResult is not changed on that path.
            try
            {
                // The PCL spool file shares the XML file's path without '.xml', so a path ending
                // 'job.pcl.xml' gives 'job.pcl'. Replace removes every '.xml' in the path, not
                // only the suffix.
                printJobModel.JobPclFilePath = printJobModel.JobXmlFilePath.Replace(".xml", "");//PCL 临时文件路径
                printJobModel.PCLXmlInfo = XMLHelper.DeserializeFromFile<PCLXmlInfoModel>(printJobModel.JobXmlFilePath);//反序列化作业XML文件

                // Each failed check below follows the same pattern: it sets JobDataError with
                // result 0, notifies once and returns, so no later step runs.
                if (printJobModel.PCLXmlInfo == null)
                {
                    printJobModel.JobProcessState = JobProcessState.JobDataError;
                    printJobModel.JobResult = 0;
                    printJobModel.JobResultInfo = "打印信息不正确，无法打印";
                    this.OnDataChange(printJobModel);
                    return;
                }

                // PortName must pass Utilities.CheckIP, because it selects the printer
                // configuration file and is the address used later for status queries.
                if (!Utilities.CheckIP(printJobModel.PCLXmlInfo.PortName))
                {
                    printJobModel.JobProcessState = JobProcessState.JobDataError;
                    printJobModel.JobResult = 0;
                    printJobModel.JobResultInfo = "打印机信息不正确，无法打印";
                    this.OnDataChange(printJobModel);
                    return;
                }

                // Keeps the text after the last backslash, so 'C:\docs\a.pdf' gives 'a.pdf'. With
                // no backslash, LastIndexOf returns -1, index becomes 0 and the whole name is
                // kept.
                int index = printJobModel.PCLXmlInfo.FileName.LastIndexOf("\\") + 1;
                printJobModel.JobName = printJobModel.PCLXmlInfo.FileName.Substring(index, printJobModel.PCLXmlInfo.FileName.Length - index);

                //XML配置文件
                var printerconfPath = SPSettings.PrinterConfPath(printJobModel.PCLXmlInfo.PortName);
                // The configuration is chosen by printer port, so each printer address has its own
                // barcode and Secs settings.
                var printerConfJson = XMLHelper.DeserializeFromFile<PrinterConfXmlModel>(printerconfPath);
                printJobModel.PrinterConf = XMLHelper.DeserializeFromFile<PrinterConfXmlModel>(printerconfPath);
                if (printJobModel.PrinterConf == null)
                {
                    printJobModel.JobProcessState = JobProcessState.JobDataError;
                    printJobModel.JobResult = 0;
                    printJobModel.JobResultInfo = "打印机配置信息错误，无法打印";
                    this.OnDataChange(printJobModel);
                    return;
                }


                bool bPrinTestPage = false;
                // The test page skips PCL parsing, so its copies, pages, duplex and paper size
                // stay as read from the job XML. Barcode embedding is skipped for it further down.
                if (printJobModel.PCLXmlInfo.FileName == "测试页")
                {
                    bPrinTestPage = true;
                }
                else
                {
                    // Runs PRN2BMP.exe on the PCL file and overwrites the job XML's copies, pages,
                    // duplex and paper size with the parsed values. A null result means the tool
                    // or its output failed.
                    PCLXmlInfoModel pclInfo = ParsedJobXML();

                    if (pclInfo == null)
                    {
                        printJobModel.JobProcessState = JobProcessState.JobDataError;
                        printJobModel.JobResult = 0;
                        printJobModel.JobResultInfo = "作业信息错误，无法打印";
                        this.OnDataChange(printJobModel);
                        return;
                    }
                    // Copies and Pages set here determine how many barcode images InsertBarcodePCL
                    // generates.
                    printJobModel.PCLXmlInfo.Copies = pclInfo.Copies;
                    printJobModel.PCLXmlInfo.Pages = pclInfo.Pages;
                    printJobModel.PCLXmlInfo.Duplex = pclInfo.Duplex;
                    printJobModel.PCLXmlInfo.PaperSize = pclInfo.PaperSize;
                }

                // conf.xml in the application's config folder supplies user, department, company,
                // encryption mode and SSL setting. If a node is missing, SelectSingleNode returns
                // null and reading InnerText throws, which sends the job to the catch block.
                string configPath = AppDomain.CurrentDomain.BaseDirectory + "config\\conf.xml";
                XmlDocument doc = new XmlDocument();
                doc.Load(configPath);
                printJobModel.ClientUserName = doc.SelectSingleNode("/configuration/UserInfo/UserName").InnerText;
                printJobModel.ClientDepName = doc.SelectSingleNode("/configuration/UserInfo/DepName").InnerText;
                printJobModel.ClientCompany = doc.SelectSingleNode("/configuration/UserInfo/Company").InnerText;
                printJobModel.Encryption = doc.SelectSingleNode("/configuration/Local/encryption").InnerText;
                printJobModel.SSL = doc.SelectSingleNode("/configuration/Local/ssl").InnerText;
                // Cleared first, so a job without embedding carries empty strings rather than
                // stale values.
                printJobModel.Barcode = "";
                printJobModel.BarcodeText = "";
                // The processed file name without '.pcl' becomes the JobID that JobQuery sends to
                // the printer, and it is copied into the XML info that goes with the job.
                printJobModel.JobID = printJobModel.PCLXmlInfo.ProcessedFileName.Replace(".pcl", "");
                printJobModel.PCLXmlInfo.JobID = printJobModel.JobID;
                // Every local IP and MAC entry from Utilities.GetAllIpAndMac is joined into one
                // string with ';' between entries.
                printJobModel.PCLXmlInfo.HostInterface = String.Join(";", Utilities.GetAllIpAndMac());


                // Embedding starts when either the barcode image or the barcode text is enabled,
                // and it is skipped for the test page.
                if (printJobModel.PrinterConf.Barcode.InsertBarcode || printJobModel.PrinterConf.Barcode.InsertBarcodeText)//如果要插入条码或者条码文本
                {
                    if (!bPrinTestPage)
                    {
                        // The dialog appears only when a configured content contains %SEC%,
                        // because ReplaceCoreBarcodeOrText fills that placeholder from the Sec
                        // value chosen here. Since && binds tighter than ||, each null check pairs
                        // with its own Contains.
                        if (printJobModel.PrinterConf.Barcode.Imagesetting != null && printJobModel.PrinterConf.Barcode.Imagesetting.imagecontent.Contains("%SEC%")
                            || printJobModel.PrinterConf.Barcode.Barcodesetting != null && printJobModel.PrinterConf.Barcode.Barcodesetting.textcontent.Contains("%SEC%")
                            )
                        {
                            JobInfoForForm formData = new JobInfoForForm();
                            formData.JobName = printJobModel.JobName;
                            formData.Secs = printJobModel.PrinterConf.Secs;
                            PrintJobForm pjf = new PrintJobForm(formData);
                            pjf.BringToFront();
                            // ShowDialog blocks this thread until the user answers. Any result
                            // other than OK ends preparation with FormCancel, before any barcode
                            // work is done.
                            if (pjf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                printJobModel.PCLXmlInfo.Sec = pjf.Sec;
                                printJobModel.PCLXmlInfo.Tip = pjf.Tip;
                            }
                            else
                            {
                                printJobModel.JobProcessState = JobProcessState.FormCancel;
                                printJobModel.JobResult = 0;
                                printJobModel.JobResultInfo = "用户取消";
                                this.OnDataChange(printJobModel);
                                return;
                            }
                        }


                        // Placeholders are expanded once here. The copy slot '{0:000}' and page
                        // slot '{1}' are kept for GetJobBarcodeOrText to fill for each image. A
                        // disabled kind yields an empty string.
                        string newImageContent = printJobModel.PrinterConf.Barcode.InsertBarcode ? ReplaceCoreBarcodeOrText(printJobModel.PrinterConf.Barcode.Imagesetting.imagecontent) : "";
                        string newTextContent = printJobModel.PrinterConf.Barcode.InsertBarcodeText ? ReplaceCoreBarcodeOrText(printJobModel.PrinterConf.Barcode.Barcodesetting.textcontent) : "";

                        // The stored values show the first copy and page, so 'A{0:000}-{1}' is
                        // stored as 'A001-001'.
                        printJobModel.Barcode = newImageContent.Replace("{0:000}", "001").Replace("{1}", "001");
                        printJobModel.BarcodeText = newTextContent.Replace("{0:000}", "001").Replace("{1}", "001");

                        // On success the PCL spool file has been rewritten in place with the
                        // barcodes. False leaves the job in JobDataError.
                        var result = InsertBarcodePCL(newImageContent, newTextContent, 3);
                        if (!result)
                        {
                            printJobModel.JobProcessState = JobProcessState.JobDataError;
                            printJobModel.JobResult = 0;
                            printJobModel.JobResultInfo = "作业条码处理失败，无法打印";
                            this.OnDataChange(printJobModel);
                            return;
                        }
                        // When this parser file exists and deserializes, its copies, duplex, media
                        // size and page count replace the current values; otherwise the current
                        // values stay.
                        var pclParser = XMLHelper.DeserializeFromFile<PCLParserInfoModel>(printJobModel.JobXmlFilePath + ".parser.xml");
                        if (pclParser != null)
                        {
                            printJobModel.PCLXmlInfo.Copies = pclParser.Copies;
                            printJobModel.PCLXmlInfo.Duplex = pclParser.Duplex;
                            printJobModel.PCLXmlInfo.MediaSize = pclParser.MediaSize;
                            printJobModel.PCLXmlInfo.Pages = pclParser.PageCount;
                        }
                        // Barcoded jobs notify twice: JobDataEventset here, then JobDataReady
                        // below.
                        printJobModel.JobProcessState = JobProcessState.JobDataEventset;
                        this.OnDataChange(printJobModel);
                    }
                }
                printJobModel.JobProcessState = JobProcessState.JobDataReady;
                this.OnDataChange(printJobModel);

            }
            catch (Exception ex)
            {
                // Unlike the checks above, this path leaves JobResult unchanged and logs the
                // exception after notifying.
                printJobModel.JobProcessState = JobProcessState.JobDataError;
                printJobModel.JobResultInfo = "打印处理失败";
                this.OnDataChange(printJobModel);
                LogHelper.Error(ex);
            }
        }


        /// <summary>
        /// 替换条码，条码文本中的变量
        /// </summary>
        /// <param name="strBarcodeOrText"></param>
        /// <returns></returns>
        public string ReplaceCoreBarcodeOrText(string strBarcodeOrText)
        {
            // Null or empty input returns an empty string, so callers can keep calling Replace on
            // the result.
            if (String.IsNullOrEmpty(strBarcodeOrText))
            {
                return "";
            }

            // The clock is read once, so %DATE% (8 digits, yyyyMMdd) and %TIME% (14 digits,
            // yyyyMMddHHmmss) agree within one call.
            var now = DateTime.Now;

            // Replacements run in sequence, so a substituted value that itself contains a later
            // placeholder would be expanded too.
            strBarcodeOrText = strBarcodeOrText.Replace("%USERNAME%", printJobModel.ClientUserName);//替换用户名
            strBarcodeOrText = strBarcodeOrText.Replace("%CNNAME%", printJobModel.ClientUserName);//替换客户端用户名
            strBarcodeOrText = strBarcodeOrText.Replace("%DEP%", printJobModel.ClientDepName);//替换部门

            strBarcodeOrText = strBarcodeOrText.Replace("%PRINTERNAME%", printJobModel.PCLXmlInfo.JPrinterName);//替换打印机名
            strBarcodeOrText = strBarcodeOrText.Replace("%PRINTERIP%", printJobModel.PCLXmlInfo.PortName);//替换打印机IP

            // Sec is set only when the dialog in JobFileDataTask was shown and confirmed;
            // otherwise whatever the job XML held is used.
            strBarcodeOrText = strBarcodeOrText.Replace("%SEC%", printJobModel.PCLXmlInfo.Sec);//替换密集度标识

            strBarcodeOrText = strBarcodeOrText.Replace("%IPADDR%", printJobModel.PCLXmlInfo.IPAddr);//替换IP地址
            strBarcodeOrText = strBarcodeOrText.Replace("%COMPUTERNAME%", printJobModel.PCLXmlInfo.ComputerName);//替换电脑名
            // CJobID must parse as an int, or a FormatException reaches the caller. The value is
            // padded to at least three digits, so '7' gives '007' and '1234' stays '1234'.
            strBarcodeOrText = strBarcodeOrText.Replace("%JOBINDEX%", int.Parse(printJobModel.PCLXmlInfo.CJobID).ToString("d3"));//替换JOB索引
            // Copies and pages use the same three-digit padding, so 2 copies give '002'.
            strBarcodeOrText = strBarcodeOrText.Replace("%Copies%", printJobModel.PCLXmlInfo.Copies.ToString("d3"));//替换份数
            strBarcodeOrText = strBarcodeOrText.Replace("%PAGECOUNT%", printJobModel.PCLXmlInfo.Pages.ToString("d3"));//替换页数

            strBarcodeOrText = strBarcodeOrText.Replace("%DATE%", now.ToString("yyyyMMdd"));//替换日期
            strBarcodeOrText = strBarcodeOrText.Replace("%TIME%", now.ToString("yyyyMMddHHmmss"));//替换时间
            strBarcodeOrText = strBarcodeOrText.Replace("%COMPANY%", printJobModel.ClientCompany);//替换公司名
            return strBarcodeOrText;
        }

        /// <summary>
        /// 得到要产生的条码列表
        /// </summary>
        /// <param name="imagemode">嵌入方式</param>
        /// <param name="coreBarcode">条码</param>
        /// <param name="coreBarcodeText">条码文本</param>
        /// <returns></returns>
        public List<R_JobBarcode> GetJobBarcode(string imagemode, string coreBarcode, string coreBarcodeText)
        {
            // Unknown or null modes yield an empty list. The four page modes share one generator,
            // which emits an entry for every page of every copy without regard to first or last
            // page.
            switch (imagemode)
            {
                case "perjob":
                    return GetJobBarcodeByPerJob(coreBarcode, coreBarcodeText);
                case "percopy":
                    return GetJobBarcodeByPerCopy(coreBarcode, coreBarcodeText);
                case "perpage":
                case "firstpage":
                case "lastpage":
                case "firstandlastpage":
                    return GetJobBarcodeByPerPage(imagemode, coreBarcode, coreBarcodeText);
                default:
                    return new List<R_JobBarcode>();
            }
        }

        /// <summary>
        /// 得到作业级的条码
        /// </summary>
        /// <param name="coreBarcode"></param>
        /// <param name="coreBarcodeText"></param>
        /// <returns></returns>
        private List<R_JobBarcode> GetJobBarcodeByPerJob(string coreBarcode, string coreBarcodeText)
        {
            // Exactly one entry, type 1, keyed by the job GUID, with both the copy slot and the
            // page slot set to '001'.
            List<R_JobBarcode> lstFiles = new List<R_JobBarcode>();

            R_JobBarcode barcode = new R_JobBarcode();
            barcode.JobID = printJobModel.GUID;
            barcode.PageNo = 1;
            barcode.CopyNo = 1;
            barcode.BarcodeType = 1;
            barcode.Barcode = coreBarcode.Replace("{0:000}", "001").Replace("{1}", "001");
            barcode.BarcodeText = coreBarcodeText.Replace("{0:000}", "001").Replace("{1}", "001");

            lstFiles.Add(barcode);

            return lstFiles;
        }


        /// <summary>
        /// 得到份级的条码
        /// </summary>
        /// <param name="coreBarcode"></param>
        /// <param name="coreBarcodeText"></param>
        /// <returns></returns>
        private List<R_JobBarcode> GetJobBarcodeByPerCopy(string coreBarcode, string coreBarcodeText)
        {
            List<R_JobBarcode> lstFiles = new List<R_JobBarcode>();
            // Copies of zero or less give an empty list. Copy n puts n, padded to three digits,
            // into '{0:000}', and '{1}' always gets '001'. Type 2.
            for (int copy = 1; copy < printJobModel.PCLXmlInfo.Copies + 1; copy++)
            {
                R_JobBarcode barcode = new R_JobBarcode();
                barcode.JobID = printJobModel.GUID;
                barcode.PageNo = 1;
                barcode.CopyNo = copy;
                barcode.BarcodeType = 2;
                barcode.Barcode = coreBarcode.Replace("{0:000}", copy.ToString("d3")).Replace("{1}", "001");
                barcode.BarcodeText = coreBarcodeText.Replace("{0:000}", copy.ToString("d3")).Replace("{1}", "001");

                lstFiles.Add(barcode);

            }
            return lstFiles;
        }

        /// <summary>
        /// 得到页级条码
        /// </summary>
        /// <param name="imagemode"></param>
        /// <param name="coreBarcode"></param>
        /// <param name="coreBarcodeText"></param>
        /// <returns></returns>
        private List<R_JobBarcode> GetJobBarcodeByPerPage(string imagemode, string coreBarcode, string coreBarcodeText)
        {
            // Produces Copies × Pages entries, ordered copy first. For 2 copies of 3 pages that is
            // 6 entries, and the fourth is copy '002', page '001'. Type 3.
            List<R_JobBarcode> lstFiles = new List<R_JobBarcode>();
            for (int copy = 1; copy < printJobModel.PCLXmlInfo.Copies + 1; copy++)
            {
                for (int page = 1; page < printJobModel.PCLXmlInfo.Pages + 1; page++)
                {
                    R_JobBarcode barcode = new R_JobBarcode();
                    barcode.JobID = printJobModel.GUID;
                    barcode.PageNo = page;
                    barcode.CopyNo = copy;
                    barcode.BarcodeType = 3;
                    barcode.Barcode = coreBarcode.Replace("{0:000}", copy.ToString("d3")).Replace("{1}", page.ToString("d3"));
                    barcode.BarcodeText = coreBarcodeText.Replace("{0:000}", copy.ToString("d3")).Replace("{1}", page.ToString("d3"));
                    lstFiles.Add(barcode);

                }
            }
            return lstFiles;
        }


        /// <summary>
        /// 插入条码、工位码
        /// </summary>
        public bool InsertBarcodePCL(string mainImageContent, string mainTextContent, int showBarType)
        {
            // Any exception, whether from starting a tool, loading a bitmap or a file operation,
            // is logged and returns false. On that path the temporary image folder is left in
            // place.
            try
            {
                string strSourcePath = "";
                string strFile = "";
                // Counts images across all copies and pages, starting at 1. Names are padded to
                // four digits, so they sort in generation order; the fifth image is '0005_24.bmp'.
                int nJob = 1;

                // Each job gets its own image folder under bmptmp, named by its GUID, which keeps
                // concurrent jobs from sharing images.
                string tmpBmpPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bmptmp", printJobModel.GUID.ToString());
                if (!System.IO.Directory.Exists(tmpBmpPath))
                {
                    System.IO.Directory.CreateDirectory(tmpBmpPath);
                }


                string prn2bmpPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrcdTool", "PDF417BMP", "Pdf417Bmp.exe");
                // One image is made for each page of every copy, in copy-major order, for every
                // imagemode; the mode only changes which numbers fill the slots.
                for (int cpy = 1; cpy < printJobModel.PCLXmlInfo.Copies + 1; cpy++)
                {

                    for (int page = 1; page < printJobModel.PCLXmlInfo.Pages + 1; page++)
                    {
                        string bmpPath = Path.Combine(tmpBmpPath, nJob.ToString("d4") + "_24.bmp");
                        // Both contents are filled using Imagesetting.imagemode, so the text
                        // follows the image's numbering mode.
                        string imgContentTemp = GetJobBarcodeOrText(mainImageContent, printJobModel.PrinterConf.Barcode.Imagesetting.imagemode, cpy, page);
                        string textContentTemp = GetJobBarcodeOrText(mainTextContent, printJobModel.PrinterConf.Barcode.Imagesetting.imagemode, cpy, page);

                        //产生条码
                        strFile = " " + QuoteArgument(imgContentTemp);
                        strFile += " " + QuoteArgument(textContentTemp);
                        strFile += " " + QuoteArgument(bmpPath);//输出图片路径
                        // Module sizes scale from bases 5, 3.5 and 230; with scaling "2" they are
                        // 10, 7 and 460. The value is read and written with a '.' decimal point,
                        // whatever the machine's culture.
                        strFile += string.Format(CultureInfo.InvariantCulture, " \"{0}\"", 5 * double.Parse(printJobModel.PrinterConf.Barcode.Barcodesetting.scaling, CultureInfo.InvariantCulture));
                        strFile += string.Format(CultureInfo.InvariantCulture, " \"{0}\"", 3.5 * double.Parse(printJobModel.PrinterConf.Barcode.Barcodesetting.scaling, CultureInfo.InvariantCulture));
                        strFile += string.Format(CultureInfo.InvariantCulture, " \"{0}\"", 230 * double.Parse(printJobModel.PrinterConf.Barcode.Barcodesetting.scaling, CultureInfo.InvariantCulture));
                        // The font name is passed as the final argument to the image tool.
                        strFile += string.Format(" \"{0}\"", "宋体");

                        LogHelper.Info("产生条码：" + prn2bmpPath + " " + strFile);


                        Process P = new Process();
                        P.StartInfo.FileName = prn2bmpPath;
                        P.StartInfo.Arguments = strFile;

                        P.StartInfo.UseShellExecute = false;
                        P.StartInfo.RedirectStandardInput = true;
                        P.StartInfo.RedirectStandardOutput = true;
                        P.StartInfo.RedirectStandardError = true;
                        P.StartInfo.CreateNoWindow = true;
                        P.Start();
                        // Reading standard output to its end blocks until the tool closes it,
                        // which comes before the bitmap file is opened below.
                        string result = P.StandardOutput.ReadToEnd();
                        P.Close();
                        LogHelper.Info("条码图片产生完成：" + bmpPath);

                        // The 24-bit '_24.bmp' is converted to 1bpp and saved without the '_24'
                        // suffix, so '0001_24.bmp' becomes '0001.bmp'. The 24-bit file stays in
                        // the folder until the folder is deleted.
                        System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(bmpPath);
                        var bit1bppArgbBitmap = Utilities.Get1bppArgbBitmap(bitMap);
                        LogHelper.Info("条码图片产生完成：GetFormat1bppArgbBitmap");
                        bit1bppArgbBitmap.Save(bmpPath.Replace("_24.bmp", ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                        bitMap.Dispose();
                        bit1bppArgbBitmap.Dispose();
                        nJob++;
                    }
                }

                // The PCL file, the image folder, a numeric position from GetBarcodePos, and the x
                // and y offsets are passed to the merge tool.
                strSourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrcdTool", "PRN2BMP.exe");
                strFile = "-prn " + QuoteArgument(printJobModel.JobPclFilePath);
                strFile += " -bmp " + QuoteArgument(tmpBmpPath);
                strFile += string.Format(" -pos \"{0}\" -offX {1} -offY {2} ", GetBarcodePos(printJobModel.PrinterConf.Barcode.Imagesetting.imageposition), QuoteArgument(Convert.ToString(printJobModel.PrinterConf.Barcode.Imagesetting.shiftadjustmentx)), QuoteArgument(Convert.ToString(printJobModel.PrinterConf.Barcode.Imagesetting.shiftadjustmenty)));
                LogHelper.Info("开始嵌入条码：" + strSourcePath + " " + strFile);

                Process p = new Process();
                p.StartInfo.FileName = strSourcePath;
                p.StartInfo.Arguments = strFile;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // Standard output is read to the end before WaitForExit, so the call cannot hang
                // on a full output pipe.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Close();
                // The image folder is deleted recursively right after the tool returns, before its
                // result is checked.
                System.IO.Directory.Delete(tmpBmpPath, true);

                // Success is judged by whether '<pcl>.bar' exists. That file then replaces the PCL
                // spool file through delete, copy and delete.
                string strBarFilePath = printJobModel.JobPclFilePath + ".bar";
                LogHelper.Info(strBarFilePath + "   " + strBarFilePath);
                if (System.IO.File.Exists(strBarFilePath))
                {
                    LogHelper.Info("条码嵌入成功, 作业: %s");
                    System.IO.File.Delete(printJobModel.JobPclFilePath);
                    System.IO.File.Copy(strBarFilePath, printJobModel.JobPclFilePath);
                    System.IO.File.Delete(strBarFilePath);
                    return true;
                }
                else
                {
                    LogHelper.Error("条码嵌入错误：未能找到嵌码后文件." + strBarFilePath);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("嵌入条码失败:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Quotes one argument so that Windows command-line parsing gives it back unchanged. A run
        /// of backslashes before a quote is doubled plus one to escape the quote, backslashes
        /// before other characters are kept, and trailing backslashes are doubled because the
        /// closing quote follows. So a"b becomes "a\"b", C:\dir\ becomes "C:\dir\\", and null
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                value = "";
            }
            var sb = new System.Text.StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Maps names onto a 3×3 grid read row by row, from 0 at top left to 8 at bottom right.
        /// Unknown or null names fall to 8, the same as rightbottom.
        /// </summary>
        public int GetBarcodePos(string position)
        {
            switch (position)
            {
                case "lefttop":
                    return 0;
                case "top":
                    return 1;
                case "righttop":
                    return 2;
                case "left":
                    return 3;
                case "center":
                    return 4;
                case "right":
                    return 5;
                case "leftbottom":
                    return 6;
                case "bottom":
                    return 7;
                case "rightbottom":
                    return 8;
                default:
                    return 8;
            }
        }

        /// <summary>
        /// 解析作业信息
        /// </summary>
        public PCLXmlInfoModel ParsedJobXML()
        {
            // Returns null if the tool leaves no parser file, if any exception occurs, or if
            // deserialization yields null. The caller treats all three cases as a job error.
            PCLXmlInfoModel pclInfo = null;
            try
            {
                string strSourcePath = "";
                string strFile = "";

                strSourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrcdTool", "PRN2BMP.exe");//解析工具
                // The tool writes its result next to the PCL file as '<pcl>.parser.xml'.
                string xmlPath = printJobModel.JobPclFilePath + ".parser.xml";
                strFile = "-prn " + QuoteArgument(printJobModel.JobPclFilePath) + " -xml " + QuoteArgument(xmlPath);
                LogHelper.Debug("开始分析作业信息：" + strSourcePath + " " + strFile);

                Process p = new Process();
                //设置程序路径
                p.StartInfo.FileName = strSourcePath;
                p.StartInfo.Arguments = strFile;
                //是否使用操作系统shell启动
                p.StartInfo.UseShellExecute = false;
                // 接受来自调用程序的输入信息
                p.StartInfo.RedirectStandardInput = true;
                //是否从调用程序获取输出信息
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;//重定向标准错误输出
                p.StartInfo.CreateNoWindow = true;//不显示程序窗口
                p.Start();//启动程序
                // Standard output is read to the end before waiting, so the tool cannot block on a
                // full output pipe.
                string output = p.StandardOutput.ReadToEnd();
                // ExitCode is read after WaitForExit, since the tool may close its output before it
                // has exited.
                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Close();
                LogHelper.Debug(xmlPath);

                // The parser file's existence is the only success test used here.
                if (System.IO.File.Exists(xmlPath))
                {
                    LogHelper.Info("作业分析成功");
                    pclInfo = XMLHelper.DeserializeFromFile<PCLXmlInfoModel>(xmlPath);
                }
                else
                {
                    LogHelper.Error("作业分析错误：未能找到分析后文件." + xmlPath);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("作业分析失败:" + ex.Message);
            }

            return pclInfo;
        }


        /// <summary>
        /// 替换嵌入条码、条码文本内容
        /// </summary>
        /// <param name="strBarcodeOrText"></param>
        /// <param name="imageMode"></param>
        /// <param name="copy"></param>
        /// <param name="page"></param>
        public string GetJobBarcodeOrText(string strBarcodeOrText, string imageMode, int copy, int page)
        {
            LogHelper.Info("嵌入条码方式：" + imageMode);
            // Only '{0:000}' (copy) and '{1}' (page) are filled, each padded to three digits. In
            // perpage, copy 2 page 5 gives '002' and '005', while perjob always gives '001' and
            // '001'. An empty mode acts like perpage, and any other mode, including null, returns
            // the text unchanged.
            switch (imageMode)
            {
                case "perjob":
                    strBarcodeOrText = strBarcodeOrText.Replace("{0:000}", "001").Replace("{1}", "001");
                    break;
                case "percopy":
                    strBarcodeOrText = strBarcodeOrText.Replace("{0:000}", copy.ToString("d3")).Replace("{1}", "001");
                    break;
                case "perpage":
                case "firstpage":
                case "lastpage":
                case "firstandlastpage":
                case "":
                    strBarcodeOrText = strBarcodeOrText.Replace("{0:000}", copy.ToString("d3")).Replace("{1}", page.ToString("d3"));
                    break;

            }

            return strBarcodeOrText;
        }

        /// <summary>
        /// 下发发送文件发送指令
        /// </summary>
        public void SendFileToPrinter()
        {
            try
            {
                // A job already marked PrintCancel skips encryption and sending, but it is still
                // notified and its spool files are still deleted.
                if (printJobModel.JobProcessState != JobProcessState.PrintCancel)
                {
                    // Only the exact value 'aesecb' from conf.xml triggers encryption; any other
                    // value sends the PCL file unencrypted.
                    if (printJobModel.Encryption == "aesecb")
                    {
                        EncryptFile();
                    }
                    // Logs the current time and the time elapsed since the job's CreateTime.
                    LogHelper.Info("开始准备发送文件" + DateTime.Now + "  " + (DateTime.Now - printJobModel.CreateTime));

                    // The returned model replaces the shared one, and it is the one notified and
                    // used by JobQuery.
                    printJobModel = PrinterAPI.SendJobDataBySplit(printJobModel);
                    LogHelper.Info("发送文件完成" + DateTime.Now + "  " + (DateTime.Now - printJobModel.CreateTime));
                }
                this.OnDataChange(printJobModel);
            }
            catch (Exception ex)
            {
                LogHelper.Error("打印提交失败：" + ex.Message);
                LogHelper.Error(ex);
                printJobModel.JobProcessState = JobProcessState.SendError;
                printJobModel.JobResult = 0;
                printJobModel.JobResultInfo = "打印提交失败";
                this.OnDataChange(printJobModel);
                // On failure, waits five seconds before the spool files are deleted.
                System.Threading.Thread.Sleep(5000);
            }
            // Runs after both the success path and the catch, so the spool files are removed
            // whether sending succeeded, was skipped or failed.
            Utilities.DeletePrintFile(printJobModel.JobXmlFilePath);
        }


        /// <summary>
        /// 加密文件
        /// </summary>
        private void EncryptFile()
        {
            try
            {
                // The unencrypted copy is '<name>.end.pcl'. It is created only if absent, so a
                // copy left behind by an earlier failure is reused as the source.
                var clearPclFile = printJobModel.JobPclFilePath.Replace(".pcl", ".end.pcl");
                if (!File.Exists(clearPclFile))
                {
                    File.Copy(printJobModel.JobPclFilePath, clearPclFile);
                }

                using (FileStream fsSource = new FileStream(clearPclFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using FileStream fsEncrypted = new FileStream(printJobModel.JobPclFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    // The buffer is the full file size, so the loop normally encrypts the whole
                    // file in one AESHelper.Encrypt call and writes the result over the PCL path,
                    // which FileMode.Create truncates first.
                    byte[] bytes = new byte[fsSource.Length];
                    int n = 0;
                    while ((n = fsSource.Read(bytes, 0, (int)fsSource.Length)) != 0)
                    {
                        MemoryStream writeMemoryStream = new MemoryStream();
                        writeMemoryStream.Write(bytes, 0, n);
                        byte[] encryBytes = AESHelper.Encrypt(writeMemoryStream.ToArray());
                        fsEncrypted.Write(encryBytes, 0, encryBytes.Length);
                        fsEncrypted.Flush();
                    }
                    fsEncrypted.Close();
                }
                // The unencrypted copy is deleted only after the encrypted file is closed; if an
                // error occurs first, the copy stays on disk.
                File.Delete(clearPclFile);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                // The file at JobPclFilePath may be empty or partly written, so it must not be sent.
                throw;
            }
        }


        /// <summary>
        /// 查询作业状态
        /// </summary>
        public void JobQuery()
        {
            // Loops until the job is Completed, Cancelled or Failed, until an unrecognized status
            // arrives while JobState is PrintCancel, or until the timeout. Queueing and Printing
            // update the model without notifying, so subscribers hear only the final state.
            bool bQuery = false;
            int subCount = 0;
            while (!bQuery)
            {
                try
                {

                    // An exception from the query is logged and the pass still counts toward the
                    // limit, so polling continues through transient failures.
                    var queryResult = PrinterAPI.GetJobStates(printJobModel.JobID, printJobModel.PCLXmlInfo.PortName);
                    switch (queryResult.JobStatus)
                    {
                        case JobStatus.Queueing:
                            printJobModel.JobProcessState = JobProcessState.Printing;
                            printJobModel.JobResultInfo = "排队中";
                            break;
                        case JobStatus.Processing:
                        case JobStatus.Printing:
                            printJobModel.JobProcessState = JobProcessState.Printing;
                            printJobModel.JobResultInfo = "打印中";
                            break;
                        case JobStatus.Completed:
                            // Completion is the only outcome that sets JobResult to 1.
                            bQuery = true;
                            printJobModel.JobResult = 1;
                            printJobModel.JobProcessState = JobProcessState.PrintOK;
                            printJobModel.JobResultInfo = "开始输出";
                            break;
                        case JobStatus.Cancelled:
                            bQuery = true;
                            printJobModel.JobProcessState = JobProcessState.PrintCancel;
                            printJobModel.JobResult = 0;
                            printJobModel.JobResultInfo = "用户取消";
                            break;
                        case JobStatus.Failed:
                            bQuery = true;
                            printJobModel.JobProcessState = JobProcessState.PrintError;
                            printJobModel.JobResult = 0;
                            printJobModel.JobResultInfo = "打印错误";
                            break;
                        default:
                            // An unrecognized status ends polling only when the job's JobState is
                            // PrintCancel; otherwise the loop keeps polling.
                            if (printJobModel.JobState == JobState.PrintCancel)
                            {
                                bQuery = true;
                                printJobModel.JobProcessState = JobProcessState.PrintCancel;
                                printJobModel.JobResult = 0;
                                printJobModel.JobResultInfo = "用户取消";
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
                // Polling gives up after 720 passes of 5 s (an hour), failed ones included.
                subCount++;
                if (!bQuery && subCount >= 720)
                {
                    bQuery = true;
                    printJobModel.JobProcessState = JobProcessState.PrintError;
                    printJobModel.JobResult = 0;
                    printJobModel.JobResultInfo = "查询作业状态超时";
                }
                // The sleep also follows the final pass, so the result notification arrives about
                // 5 s after the terminal status is seen.
                System.Threading.Thread.Sleep(5000);
            }
            // Raised exactly once, after polling ends, with the terminal or timeout state.
            this.OnDataChange(printJobModel);
        }

    }
}
