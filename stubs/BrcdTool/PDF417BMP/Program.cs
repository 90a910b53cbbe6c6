// Stand-in for the Windows tool BrcdTool\PDF417BMP\Pdf417Bmp.exe, which cannot be had here:
//   Pdf417Bmp <content> <text> <bmp path> <text size> <text gap> <width> <font>
// saves the PDF417 barcode of the content (ZXing.Net), with the text under it, as a 24-bit BMP.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using ZXing;
using ZXing.Common;

namespace Pdf417Bmp
{
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                float textSize = float.Parse(args[3], CultureInfo.InvariantCulture) * 3;
                float textGap = float.Parse(args[4], CultureInfo.InvariantCulture);
                int width = (int)double.Parse(args[5], CultureInfo.InvariantCulture);
                BarcodeWriter writer = new BarcodeWriter
                {
                    Format = BarcodeFormat.PDF_417,
                    Options = new EncodingOptions { Width = width, Height = width / 3, Margin = 0 }
                };
                writer.Options.Hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
                using (Bitmap code = writer.Write(args[0]))
                using (Font font = new Font(args[6], textSize, GraphicsUnit.Pixel))
                using (Bitmap bitmap = new Bitmap(code.Width, code.Height + (int)(textGap + textSize * 1.5f), PixelFormat.Format24bppRgb))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawImage(code, 0, 0, code.Width, code.Height);
                    StringFormat center = new StringFormat { Alignment = StringAlignment.Center };
                    graphics.DrawString(args[1], font, Brushes.Black, new RectangleF(0, code.Height + textGap, bitmap.Width, textSize * 1.5f), center);
                    bitmap.Save(args[2], ImageFormat.Bmp);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
