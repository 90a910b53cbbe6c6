/*
 * Static helpers for a print tool: removing a print job's files, validating and listing network
 * addresses, and turning images into 1-bit black-and-white bitmaps. GTo2Bit reads an 8-bit indexed
 * image, thresholds each byte into packed bits with 4-byte-aligned rows, and hands that buffer to
 * twoBit, which copies it into a new 1bpp bitmap. Get1bppArgbBitmap takes another route: it
 * redraws the image through a color matrix, thresholds each pixel read with GetPixel, and copies
 * the packed rows straight into a 1bpp bitmap. GetFormat1bppArgbBitmap instead lets GDI+ do the
 * conversion with Clone.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Runtime.InteropServices;

namespace SafePrinter.Tools
{
    public static class Utilities
    {
        /// <summary>
        /// Only a non-empty path ending in ".xml" is acted on. The prefix is the file name up to
        /// and including its first dot, so for job1.page.xml every file starting with "job1." in
        /// that directory is deleted, the XML itself included. A failed delete is logged and the
        /// loop goes on to the next file, while errors before the loop are caught by the outer
        /// handler.
        /// </summary>
        public static void DeletePrintFile(string jobfile)
        {
            try
            {
                if (string.IsNullOrEmpty(jobfile) || !jobfile.EndsWith(".xml"))
                {
                    return;
                }
                FileInfo file = new FileInfo(jobfile);
                string path = file.DirectoryName;
                int l = file.Name.IndexOf(".");
                string t = file.Name.Substring(0, l + 1);
                LogHelper.Debug(string.Format("清除打印文件：{0} {1}", path, t));
                string[] files = Directory.GetFiles(path, t + "*", SearchOption.TopDirectoryOnly);
                foreach (string sfile in files)
                {
                    try
                    {
                        LogHelper.Error(sfile);
                        File.Delete(sfile);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(string.Format("清除打印文件失败：{0} {1}", sfile, ex.Message));
                    }
                }
                LogHelper.Debug(string.Format("清除打印文件结束：{0} {1}", path, jobfile));
            }
            catch (Exception ex)
            {
                LogHelper.Error(string.Format("清除打印文件失败：{0} {1}", jobfile, ex.Message));
            }
        }

        /// <summary>
        /// 检查IP地址格式
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static bool CheckIP(string ip)
        {
            if (string.IsNullOrEmpty(ip)) return false;
            return System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        /// <summary>
        /// Returns one "ip/mac" entry per adapter that is not down. Adapters with an empty physical
        /// address or no IPv4 address are left out.
        /// </summary>
        public static List<string> GetAllIpAndMac()
        {
            List<string> result = new List<string>();

            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in nis)
            {
                if (adapter.OperationalStatus != OperationalStatus.Down)
                {
                    string mac = adapter.GetPhysicalAddress().ToString();
                    string ip4 = "";
                    IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                    {
                        // If an adapter has several IPv4 addresses, the last one listed is kept.
                        if (ip.Address.AddressFamily.ToString() == "InterNetwork")
                        {
                            ip4 = ip.Address.ToString();
                        }
                    }
                    if (mac != "" && ip4 != "")
                    {
                        // Turns the 12 hex digits into dash-separated pairs, so 001122334455
                        // becomes 00-11-22-33-44-55. Each insert shifts later positions by one,
                        // hence the positions 2, 5, 8, 11 and 14.
                        mac = mac.Insert(2, "-").Insert(5, "-").Insert(8, "-").Insert(11, "-").Insert(14, "-");
                        result.Add(ip4 + "/" + mac);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获得所有的网卡IP和mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetAllIPMac()
        {
            string all = "";
            NetworkInterface[] fNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();

            string mac = null;
            int j;
            // Each unicast address of an Ethernet adapter, IPv4 or IPv6, is appended as
            // address/MAC with no separator between entries. The MAC is re-read for every address,
            // so colons are never inserted twice.
            foreach (NetworkInterface adapter in fNetworkInterface)
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)  //只获得以太网信息
                {
                    IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                    {
                        //获得MAC地址
                        mac = adapter.GetPhysicalAddress().ToString();

                        //转化成xx:xx:xx:xx:xx:xx格式
                        for (j = 1; j < 6; j++)
                            mac = mac.Insert(3 * j - 1, ":");

                        all += ip.Address.ToString() + "/" + mac;
                    }

                }

            }

            IPHostEntry ipHost = Dns.GetHostByName(Dns.GetHostName());
            IPAddress[] ipAddress = ipHost.AddressList;
            NetworkInterface[] fNetworkInterface2 = NetworkInterface.GetAllNetworkInterfaces();

            return "";
        }

        /// <summary>
        /// Reads the pixel data as 8 bits per pixel and sets a bit for each byte above 100, packing
        /// 8 pixels per byte with the most significant bit first. A null bitmap gives null.
        /// </summary>
        public static Bitmap GTo2Bit(Bitmap bmp)
        {
            if (bmp != null)
            {
                //将Bitmap锁定到系统内存中,获得BitmapData
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadOnly,
                                           PixelFormat.Format8bppIndexed);
                int width;
                int extraformat = 0;
                int t = bmpData.Width;
                int tt = bmpData.Height;

                int stride = bmpData.Stride;
                // Padding bytes at the end of each source row, skipped after every row so posSrc
                // lands on the next row's first pixel.
                int sTride = stride - t;
                //位图中第一个像素数据的地址。它也可以看成是位图中的第一个扫描行
                IntPtr iptr = bmpData.Scan0;
                //图片大小
                int scanBytes = stride * tt;

                // Output rows are padded to a multiple of 4 bytes. For t = 50, t / 8 = 6 and 6 % 4
                // = 2, so width = 8 and extraformat = 2; for t = 64 no padding is needed.
                if (t % 32 == 0)
                {
                    width = (int)t / 8;
                }
                else
                {
                    width = (int)t / 8 + (4 - (int)t / 8 % 4);
                    if ((int)t % 8 != 0)
                    {
                        extraformat = width - (int)t / 8;
                    }
                    else
                        extraformat = width - (int)t / 8;
                }

                int posSrc = 0;
                int posDst = 0;

                //将Bitmap内容复制到数组中
                byte[] pixelValues = new byte[scanBytes];
                System.Runtime.InteropServices.Marshal.Copy(iptr, pixelValues, 0, scanBytes);


                byte[] outBuff = new byte[width * tt];

                int bits = 0;
                //转换为1bit
                for (int i = 0; i < tt; i++)
                {
                    int j;
                    for (j = 0; j < t; j++)
                    {
                        int tmpV = pixelValues[posSrc];
                        bits = (bits << 1) | ((tmpV > 100) ? 1 : 0);
                        if (j % 8 == 7)
                        {
                            outBuff[posDst] = (byte)bits;
                            posDst++;
                            bits = 0;
                        }
                        posSrc++;
                    }
                    // A row whose pixel count is not a multiple of 8 ends with a partial byte:
                    // with 50 pixels, 2 bits remain and are shifted left by 6 so they sit in the
                    // high bits. posDst is not advanced for this byte, so extraformat (2 here)
                    // covers it and the padding, giving 8 bytes per row.
                    int tmp = j % 8;

                    if (tmp != 0)
                    {
                        bits <<= (8 - tmp);
                        outBuff[posDst] = (byte)bits;
                    }
                    posSrc += sTride;

                    posDst += extraformat;
                }

                System.Runtime.InteropServices.Marshal.Copy(pixelValues, 0, iptr, scanBytes);
                bmp.UnlockBits(bmpData);

                // outBuff uses 4-byte-aligned rows, which twoBit expects to match the new bitmap's
                // stride.
                Bitmap retBitmap = twoBit(outBuff, t, tt);
                return retBitmap;
            }
            return null;
        }

        //由1bit数据生成黑白位图。
        private static Bitmap twoBit(byte[] rawValues, int width, int height)
        {

            // rawValues must use the same row stride as the new bitmap. The same index pos is used
            // in both arrays, and only the trailing padding of each row is skipped.
            Bitmap retBitmap = new Bitmap(width, height, PixelFormat.Format1bppIndexed);

            //Lock the new bitmap
            BitmapData bmpData = retBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

            // A row's last byte may be partial, e.g. 50 pixels take 7 bytes.
            int extraformat = bmpData.Stride - (bmpData.Width + 7) / 8;

            //Pointer to the first pixel data. It can also be seen as the first scan line in the bitmap
            IntPtr iptr = bmpData.Scan0;

            //bitmap image size
            int scanBytes = bmpData.Stride * bmpData.Height;
            byte[] pixelValues = new byte[scanBytes];
            int pos = 0;
            for (int i = 0; i < height; i++)
            {
                for (int p = 0; p < (bmpData.Width + 7) / 8; p++)
                {
                    pixelValues[pos] = rawValues[pos];
                    pos++;
                }
                pos += extraformat;
            }

            //Using this method to copy the data back to the bitmap. 
            System.Runtime.InteropServices.Marshal.Copy(pixelValues, 0, iptr, scanBytes);

            //Unlock the pixels
            retBitmap.UnlockBits(bmpData);

            //set palette to grayscale.
            ColorPalette cp;

            // ColorPalette has no public constructor, so the palette is taken from a throwaway 1x1
            // 1bpp bitmap and then assigned to the result.
            using (Bitmap bmp = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format1bppIndexed))
            {
                cp = bmp.Palette;
            }
            for (int i = 0; i < 2; i+=254) //black and white only.
            {
                cp.Entries[i] = Color.FromArgb(i, i, i);
            }
            retBitmap.Palette = cp;

            return retBitmap;
        }
        /// <summary>
        /// Convert Bitmaps of all PixelFormat to 1bppIndexed format.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static Bitmap GetFormat1bppArgbBitmap(Bitmap bitmap)
        {
            // When a conversion happens, the passed bitmap is disposed and a new 300 dpi clone is
            // returned, so callers must use only the return value. An input already in 1bpp is
            // returned unchanged.
            if (bitmap.PixelFormat == PixelFormat.Format1bppIndexed)
            {
                return bitmap;
            }
            Bitmap bitmapTemp = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format1bppIndexed);
            bitmapTemp.SetResolution(300f, 300f);
            bitmap.Dispose();
            return bitmapTemp;
        }

        /// <summary>
        /// Convert Bitmaps of all PixelFormat to 1bppIndexed format approximately.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static Bitmap Get1bppArgbBitmap(Bitmap bitmap)
        {
            try
            {
                //Set for convert colors to grayscale
                using ImageAttributes imageAttributes = new ImageAttributes();

                // Rows are input channels and columns are output channels. Output red = 0.5 green
                // + 0.5 blue, green = 0.3 red + 0.3 green + 0.4 blue, and blue = 0.5 red + 0.5
                // green, while alpha passes through.
                float[][] colorMatrixElements = {
                   new float[]{    0,  0.3f,  0.5f,  0,  0},
                   new float[]{0.5f,  0.3f,  0.5f,  0,  0},
                   new float[]{0.5f,  0.4f,      0,  0,  0},
                   new float[]{    0,      0,      0,  1,  0},
                   new float[]{    0,      0,      0,  0,  1}
                };

                ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);
                imageAttributes.SetColorMatrix(colorMatrix);

                //Copy bitmap with grayscale mask
                using Bitmap bitmap1 = new Bitmap(bitmap.Width, bitmap.Height);

                Graphics graphics = Graphics.FromImage(bitmap1);
                graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap1.Width, bitmap1.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, imageAttributes);
                graphics.Dispose();

                //Convert a grayscaled bitmap into 1bppIndexed image.
                Int32 threshold = Color.FromArgb(128, 128, 128).ToArgb(); //'Change if you prefer other threshold for converting to monochrome

                //The Width of the output bitmap needs to equal modulo 8.
                int width = bitmap1.Width % 8 == 0 ? bitmap1.Width / 8 : (int)(bitmap1.Width / 8) + 1;
                // Bytes per row are rounded up to a multiple of 4 to match the 1bpp stride, so 50
                // pixels need 7 bytes, padded to 8.
                width = width % 4 == 0 ? width : ((int)(width / 4) + 1) * 4;

                //Set the length of the buffer. the length is the height of the image multiple of the width.
                int bufferSize = bitmap1.Height * width;
                byte[] buf = new byte[bufferSize];

                for (int j = 0; j < bitmap1.Height; j++)
                {
                    //A  new row
                    bufferSize = 0 + (j * width);

                    //temp for save  a bit for a byte
                    int bits = 0;
                    //temp for  tow色 value ,saving ten figures
                    int bitsColor = 0;
                    //temp for 单byte, savingtwo figures
                    for (int i = 0; i < bitmap1.Width; i++)
                    {
                        // Compares whole packed ARGB values as signed ints, so for opaque pixels
                        // the red byte decides first. (129, 0, 0) counts as light, while (128, 0,
                        // 0) and (127, 255, 255) count as dark. A light pixel gives bit 1.
                        if (bitmap1.GetPixel(i, j).ToArgb() > threshold)
                        {
                            //'printing to monochrome printers is based on that 0 represents open and 1 represents closed (the oppozite of regular reflection)
                            bitsColor = (bitsColor * 2) + 1;
                        }
                        else
                        {
                            bitsColor = (bitsColor * 2);
                        }

                        //If 8bit(1 byte) 写完, write buf.
                        bits = bits + 1;
                        if (bits == 8)
                        {
                            buf[bufferSize++] = (byte)bitsColor;
                            //'base two, 256
                            bitsColor = 0;
                            bits = 0;
                        }
                    }

                    //如果最后一位, 不满8位, 补足8位.
                    if (bits > 0)
                    {
                        // Pads the last partial byte with zero bits so the row's final pixels land
                        // in the high bits: 3 leftover pixels 101 become 10100000.
                        for (int i = bits; i < 8; i++)
                        {
                            bitsColor = (bitsColor * 2);
                        }
                        buf[bufferSize++] = (byte)bitsColor;
                    }
                }

                Bitmap bitmap2 = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format1bppIndexed);
                BitmapData bitmapData = bitmap2.LockBits(new Rectangle(0, 0, bitmap2.Width, bitmap2.Height), ImageLockMode.ReadWrite, bitmap2.PixelFormat);
                // The whole buffer is copied from Scan0 in one block, which relies on the bitmap's
                // stride being equal to width.
                Marshal.Copy(buf, 0, bitmapData.Scan0, buf.Length);
                bitmap2.UnlockBits(bitmapData);

                return bitmap2;
            }
            catch (Exception)
            {
            }

            // Reached only after an exception, so a null result means the conversion failed
            // somewhere above.
            return null;
        }
    }
}
