/*
 * Checks, on one job of 2 copies and 3 pages, how JobDataHandler turns a barcode mode and a format
 * string into barcodes and texts, with {0} taking the copy and {1} the page. It also checks how a
 * position name maps to a cell of a 3-by-3 grid and how the %…% placeholders are filled with the
 * job's values.
 */
using System;
using System.Linq;
using SafePrinter.Client.Models;
using SafePrinter.Client.Services;
using SafePrinter.Core.Models;
using Xunit;

namespace Tests
{
    public class BarcodeRuleTests
    {
        /// <summary>
        /// xUnit builds a new class instance, and so a new handler, for each test, so the CJobID
        /// change in the last test reaches no other test.
        /// </summary>
        private readonly JobDataHandler handler = new JobDataHandler(new PrintJobModel
        {
            GUID = Guid.NewGuid(),
            ClientUserName = "user",
            ClientDepName = "dep",
            ClientCompany = "company",
            PCLXmlInfo = new PCLXmlInfoModel { Copies = 2, Pages = 3, CJobID = "7", PortName = "127.0.0.2", JPrinterName = "LSP-30", Sec = "秘密" }
        });

        [Fact]
        public void GetJobBarcodeGivesOneBarcodePerJobCopyOrPage()
        {
            var perJob = handler.GetJobBarcode("perjob", "B{0:000}-{1}", "T{0:000}-{1}");
            Assert.Equal(new[] { "B001-001" }, perJob.Select(b => b.Barcode));
            Assert.Equal(handler.printJobModel.GUID, perJob[0].JobID);
            Assert.Equal(new[] { "T001-001", "T002-001" }, handler.GetJobBarcode("percopy", "B{0:000}-{1}", "T{0:000}-{1}").Select(b => b.BarcodeText));
            // Mode "firstpage" gives one barcode per copy and page, 2 × 3 = 6, copy by copy: the
            // last is copy 2, page 3, and the fourth, index 3, is copy 2, page 1.
            var perPage = handler.GetJobBarcode("firstpage", "B{0:000}-{1}", "T{0:000}-{1}");
            Assert.Equal(6, perPage.Count);
            Assert.Equal("B002-003", perPage.Last().Barcode);
            Assert.Equal("T002-001", perPage[3].BarcodeText);
            Assert.Empty(handler.GetJobBarcode("prepage", "B", "T"));
        }

        [Fact]
        public void GetJobBarcodeOrTextFillsTheCopyAndPageByMode()
        {
            Assert.Equal("X001-001", handler.GetJobBarcodeOrText("X{0:000}-{1}", "perjob", 2, 3));
            // Only "perjob" forces both copy and page to 1, and "percopy" forces only the page to
            // 1. "lastpage" and an empty mode keep both as given, and "prepage" leaves the format
            // unfilled.
            Assert.Equal("X002-001", handler.GetJobBarcodeOrText("X{0:000}-{1}", "percopy", 2, 3));
            Assert.Equal("X002-003", handler.GetJobBarcodeOrText("X{0:000}-{1}", "lastpage", 2, 3));
            Assert.Equal("X002-003", handler.GetJobBarcodeOrText("X{0:000}-{1}", "", 2, 3));
            Assert.Equal("X{0:000}-{1}", handler.GetJobBarcodeOrText("X{0:000}-{1}", "prepage", 2, 3));
        }

        [Fact]
        public void GetBarcodePosCountsTheGridFromTopLeft()
        {
            // Cells are counted row by row from the top left, so leftbottom is 6; a name the
            // handler does not know gives 8, the bottom-right cell.
            Assert.Equal(0, handler.GetBarcodePos("lefttop"));
            Assert.Equal(4, handler.GetBarcodePos("center"));
            Assert.Equal(6, handler.GetBarcodePos("leftbottom"));
            Assert.Equal(8, handler.GetBarcodePos("nowhere"));
        }

        [Fact]
        public void ReplaceCoreBarcodeOrTextFillsTheJobsValues()
        {
            // CJobID "7" comes out as 007, and copies and pages as 002 and 003; %DATE% is today's
            // date as yyyyMMdd.
            Assert.Equal("user-dep-LSP-30-127.0.0.2-秘密-007-002-003-company-" + DateTime.Now.ToString("yyyyMMdd"),
                handler.ReplaceCoreBarcodeOrText("%USERNAME%-%DEP%-%PRINTERNAME%-%PRINTERIP%-%SEC%-%JOBINDEX%-%Copies%-%PAGECOUNT%-%COMPANY%-%DATE%"));
            Assert.Equal("", handler.ReplaceCoreBarcodeOrText(null));
            handler.printJobModel.PCLXmlInfo.CJobID = "seven";
            // %JOBINDEX% needs a numeric CJobID, so "seven" makes it throw FormatException.
            Assert.Throws<FormatException>(() => handler.ReplaceCoreBarcodeOrText("%JOBINDEX%"));
        }
    }
}
