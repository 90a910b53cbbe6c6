/*
 * Checks the shared helpers one at a time: XML (de)serialization of Msg messages, settings kept in
 * config/conf.xml, IP validation, print-file deletion, conversion of bitmaps to 1 bit per pixel,
 * the memory cache, per-printer folder and database creation, and the IP white-list XML. Most
 * tests call a static helper and assert on its return value or on the files it writes. The
 * settings and printer tests touch the program's real configuration, so they either restore what
 * they change or use an IP that no other test uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using CommandCore.Command;
using SafePrinter.Common;
using SafePrinter.Core.Service;
using SafePrinter.NetTool.Domain;
using SafePrinter.Tools;
using Xunit;

namespace Tests
{
    public class ToolsTests
    {
        [Fact]
        public void XmlHelperSerializesDeserializesAndReadsTheMessageType()
        {
            Assert.Equal("<Msg type=\"DBSettingResult\"><result>1</result></Msg>", XMLHelper.Serializer(new DBSettingResultModel { result = 1 }));
            DBSettingModel model = XMLHelper.Deserialize<DBSettingModel>("<Msg type=\"DBSetting\"><PrinterIP>1.2.3.4</PrinterIP><DBEnable>1</DBEnable></Msg>");
            Assert.Equal("DBSetting", model.type);
            Assert.Equal("1.2.3.4", model.PrinterIP);
            // A root element other than Msg deserializes to null rather than throwing.
            Assert.Null(XMLHelper.Deserialize<DBSettingModel>("<Other/>"));
            Assert.Equal("DBSetting", XMLHelper.GetMsgType("<Msg type=\"DBSetting\"/>"));
            // GetMsgType returns null both when the type attribute is missing and when the input
            // is not XML at all.
            Assert.Null(XMLHelper.GetMsgType("<Msg/>"));
            Assert.Null(XMLHelper.GetMsgType("not xml"));
        }

        [Fact]
        public void SettingsAreReadAndWrittenInTheProgramsConf()
        {
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "conf.xml"), SPSettings.DefaultConfPath());
            Assert.Equal("data", SPSettings.DataFolderPath());
            // Called with no argument CheckNetwork reads the setting; called with a bool it writes
            // it and returns true.
            Assert.False(SPSettings.CheckNetwork());
            try
            {
                Assert.True(SPSettings.CheckNetwork(true));
                Assert.True(SPSettings.CheckNetwork());
                // The flag is stored in the config as "1", not as "true".
                Assert.Equal("1", ConfHelper.GetConfValue("/configuration/Local/CheckNetwork", "x"));
            }
            finally
            {
                // Restoring false in finally keeps a failed assertion from leaving the network
                // check on for other tests.
                SPSettings.CheckNetwork(false);
            }
            Assert.Equal("aesecb", ConfHelper.GetConfValue("/configuration/Local/encryption", "x"));
            // A path with no matching node returns the given default.
            Assert.Equal("x", ConfHelper.GetConfValue("/configuration/Local/Missing", "x"));
        }

        [Fact]
        public void CheckIPAcceptsOnlyDottedQuads()
        {
            Assert.True(Utilities.CheckIP("192.168.220.193"));
            Assert.False(Utilities.CheckIP("256.1.1.1"));
            Assert.False(Utilities.CheckIP("1.2.3"));
            // Null is rejected without an exception.
            Assert.False(Utilities.CheckIP(null));
        }

        [Fact]
        public void DeletePrintFileRemovesTheFilesOfOneJob()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            foreach (string name in new[] { "job7.pcl", "job7.pcl.xml", "job7.pcl.parser.xml", "job8.pcl" })
            {
                File.WriteAllText(Path.Combine(dir, name), "");
            }
            Utilities.DeletePrintFile(Path.Combine(dir, "job8.pcl"));
            Utilities.DeletePrintFile(Path.Combine(dir, "job7.pcl.xml"));
            // Only the job7 files go: the call given job7.pcl.xml removes its .pcl, .pcl.xml and
            // .pcl.parser.xml, and job8.pcl is still there after the call given its own path.
            Assert.Equal(new[] { "job8.pcl" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BitmapsAreConvertedToOneBitPerPixel()
        {
            using (Bitmap color = new Bitmap(50, 2, PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < 50; x++)
                {
                    color.SetPixel(x, 0, x < 25 ? Color.Black : Color.White);
                    color.SetPixel(x, 1, x < 25 ? Color.Black : Color.White);
                }
                using (Bitmap mono = Utilities.Get1bppArgbBitmap(color))
                {
                    Assert.Equal(PixelFormat.Format1bppIndexed, mono.PixelFormat);
                    // Pixel 3 lies in the black left half and pixel 40 in the white right half;
                    // brightness on either side of 0.5 checks that each half kept its tone.
                    Assert.True(mono.GetPixel(3, 1).GetBrightness() < 0.5f);
                    Assert.True(mono.GetPixel(40, 1).GetBrightness() > 0.5f);
                    // A bitmap that is already 1bpp is returned as the same instance, not a copy.
                    Assert.Same(mono, Utilities.GetFormat1bppArgbBitmap(mono));
                }
                // The converted copy also carries a horizontal resolution of 300 dpi.
                Bitmap converted = Utilities.GetFormat1bppArgbBitmap(color.Clone(new Rectangle(0, 0, 50, 2), PixelFormat.Format24bppRgb));
                Assert.Equal(300f, converted.HorizontalResolution);
            }
            using (Bitmap gray = new Bitmap(50, 2, PixelFormat.Format8bppIndexed))
            {
                BitmapData data = gray.LockBits(new Rectangle(0, 0, 50, 2), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                // GDI+ pads rows to 4 bytes, so a 50-pixel 8bpp row has a 52-byte stride; two rows
                // need 104 bytes and the second row starts at data.Stride.
                byte[] pixels = new byte[data.Stride * 2];
                for (int x = 0; x < 50; x++)
                {
                    // These are raw palette indices: 50 for the first 10 columns and 200 for the
                    // rest.
                    pixels[x] = pixels[data.Stride + x] = (byte)(x < 10 ? 50 : 200);
                }
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                gray.UnlockBits(data);
                using (Bitmap bits = Utilities.GTo2Bit(gray))
                {
                    Assert.Equal(PixelFormat.Format1bppIndexed, bits.PixelFormat);
                    // Index 50 (column 5) must come out black, while column 45 (index 200) must
                    // differ from it and match column 49 in the same region.
                    Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), bits.GetPixel(5, 1).ToArgb());
                    Assert.NotEqual(bits.GetPixel(5, 1).ToArgb(), bits.GetPixel(45, 1).ToArgb());
                    Assert.Equal(bits.GetPixel(45, 1).ToArgb(), bits.GetPixel(49, 1).ToArgb());
                }
            }
            Assert.Null(Utilities.GTo2Bit(null));
        }

        [Fact]
        public void MemoryCacheHelperKeepsAndRemovesValues()
        {
            MemoryCacheHelper.Set("printer", "127.0.0.2", 1);
            // A null value is not stored, so IsSet reports false for its key.
            MemoryCacheHelper.Set("nothing", null, 1);
            Assert.True(MemoryCacheHelper.IsSet("printer"));
            Assert.False(MemoryCacheHelper.IsSet("nothing"));
            Assert.Equal("127.0.0.2", MemoryCacheHelper.Get<string>("printer"));
            // Setting an existing key replaces its value.
            MemoryCacheHelper.Set("printer", "127.0.0.3", 1);
            Assert.Equal("127.0.0.3", MemoryCacheHelper.Get<string>("printer"));
            MemoryCacheHelper.Remove("printer");
            Assert.False(MemoryCacheHelper.IsSet("printer"));
            MemoryCacheHelper.Set("other", 1, 1);
            // Clear removes every key, not only the ones set in this test.
            MemoryCacheHelper.Clear();
            Assert.False(MemoryCacheHelper.IsSet("other"));
        }

        [Fact]
        public void PrinterSettingCreatesTheConfigAndDatabaseOnce()
        {
            // NewPrinter returns the path of the new printer's conf file; the checks below read
            // its default values.
            string conf = Servers.NewPrinter("127.0.0.20");
            string dir = Path.GetDirectoryName(conf);
            XmlDocument doc = new XmlDocument();
            doc.Load(conf);
            Assert.Equal("公开;内部;秘密;机密", doc.SelectSingleNode("/configuration/Secs").InnerText);
            Assert.Equal("0", doc.SelectSingleNode("/configuration/Local/BarcodeType").InnerText);
            Assert.Equal("perpage", doc.SelectSingleNode("/configuration/Barcode/imagesetting/imagemode").InnerText);
            // DB/LocalPath points at the printer's own folder.
            Assert.Equal(dir, doc.SelectSingleNode("/configuration/DB/LocalPath").InnerText);
            File.WriteAllText(conf, "<configuration />");
            // The config is written only when missing: the hand-written file survives a second
            // CreateConfigFile unchanged.
            PrinterSetting.CreateConfigFile("127.0.0.20");
            Assert.Equal("<configuration />", File.ReadAllText(conf));

            PrinterSetting.CreateDatabase("127.0.0.20");
            // The second call must not fail on the database that already exists.
            PrinterSetting.CreateDatabase("127.0.0.20");
            Assert.True(File.Exists(Path.Combine(dir, "lanxumdb.dll")));
            Assert.True(PrinterSetting.CheckPrinterDir("127.0.0.20"));
            // An IP that no test created has no printer folder.
            Assert.False(PrinterSetting.CheckPrinterDir("127.0.0.21"));
        }

        [Fact]
        public void TheWhiteListNamesEachIP()
        {
            // The listed IPs are joined with ';' into a single IP element, and the black list
            // stays empty.
            Assert.Equal("<Strategies><Strategy Type=\"Auth\"><AuthType>IP</AuthType><WhiteList><User /><IP>10.0.0.1;10.0.0.2</IP><IPMAC /><Card /></WhiteList>"
                + "<BlackList><User /><IP /><IPMAC /><Card /></BlackList></Strategy></Strategies>",
                StrategyDomain.CreateIPWhiteListXML(new List<string> { "10.0.0.1", "10.0.0.2" }));
            // An empty list switches AuthType to None and leaves out the IP element entirely.
            Assert.Contains("<AuthType>None</AuthType><WhiteList><User /><IPMAC /><Card /></WhiteList>", StrategyDomain.CreateIPWhiteListXML(new List<string>()));
        }
    }
}
