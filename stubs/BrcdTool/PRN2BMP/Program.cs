// Stand-in for the Windows tool BrcdTool\PRN2BMP.exe, which cannot be had here:
//   -prn <pcl> -xml <xml>                               writes the job's attributes (root Attribute)
//   -prn <pcl> -bmp <dir> -pos <n> -offX <x> -offY <y>  writes <pcl>.bar with the bitmaps stamped in
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PRN2BMP
{
    static class Program
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        static int Main(string[] args)
        {
            try
            {
                Dictionary<string, string> options = new Dictionary<string, string>();
                for (int i = 0; i + 1 < args.Length; i += 2)
                {
                    options[args[i]] = args[i + 1];
                }
                string pcl = Latin1.GetString(File.ReadAllBytes(options["-prn"]));
                if (options.ContainsKey("-xml"))
                {
                    WriteAttributes(pcl, options["-xml"]);
                }
                else
                {
                    Stamp(pcl, options["-prn"], options["-bmp"], int.Parse(options["-pos"]),
                        double.Parse(options["-offX"], CultureInfo.InvariantCulture), double.Parse(options["-offY"], CultureInfo.InvariantCulture));
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Copies from ESC&amp;l#X (1 when absent), Pages from the form feeds (at least 1), Duplex from
        /// ESC&amp;l#S (0 gives 1, otherwise 2), PaperSize from ESC&amp;l#A.
        /// </summary>
        static void WriteAttributes(string pcl, string xmlPath)
        {
            string copies = Parameter(pcl, 'X') ?? "1";
            int pages = Math.Max(1, pcl.Count(c => c == '\f'));
            string duplex = (Parameter(pcl, 'S') ?? "0") == "0" ? "1" : "2";
            File.WriteAllText(xmlPath, "<Attribute><Copies>" + copies + "</Copies><Pages>" + pages + "</Pages><Duplex>" + duplex
                + "</Duplex><PaperSize>" + Parameter(pcl, 'A') + "</PaperSize></Attribute>");
        }

        static string Parameter(string pcl, char command)
        {
            Match match = Regex.Match(pcl, "\x1B&l(\\d+)" + command);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Draws bitmap n (NNNN.bmp, in order) before the form feed of page n; when there are more
        /// bitmaps than pages, the pages are repeated once per copy.
        /// </summary>
        static void Stamp(string pcl, string pclPath, string bmpDir, int pos, double offX, double offY)
        {
            string[] bitmaps = Directory.GetFiles(bmpDir).Where(f => Regex.IsMatch(Path.GetFileName(f), @"^\d{4}\.bmp$")).OrderBy(f => f).ToArray();
            if (bitmaps.Length == 0)
            {
                throw new ArgumentException("no bitmaps in " + bmpDir);
            }
            List<int> pageEnds = new List<int>();
            for (int i = pcl.IndexOf('\f'); i >= 0; i = pcl.IndexOf('\f', i + 1))
            {
                pageEnds.Add(i);
            }
            string formFeed = pageEnds.Count > 0 ? "\f" : "";
            if (pageEnds.Count == 0)
            {
                pageEnds.Add(pcl.Length);
            }
            StringBuilder output = new StringBuilder();
            int copies = (bitmaps.Length + pageEnds.Count - 1) / pageEnds.Count;
            int n = 0;
            for (int copy = 0; copy < copies; copy++)
            {
                int start = 0;
                foreach (int end in pageEnds)
                {
                    output.Append(pcl, start, end - start);
                    if (n < bitmaps.Length)
                    {
                        output.Append(Raster(bitmaps[n++], pos, offX, offY));
                    }
                    output.Append(formFeed);
                    start = end + 1;
                }
            }
            if (formFeed.Length > 0)
            {
                output.Append(pcl.Substring(pageEnds.Last() + 1));
            }
            File.WriteAllBytes(pclPath + ".bar", Latin1.GetBytes(output.ToString()));
        }

        /// <summary>
        /// PCL raster graphics of a bitmap at 300 dpi, placed on an A4 page by the 3x3 grid index pos
        /// and shifted by the offsets in centimetres.
        /// </summary>
        static string Raster(string path, int pos, double offX, double offY)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                int x = Math.Max(0, pos % 3 * (2480 - bitmap.Width) / 2 + (int)(offX * 300 / 2.54));
                int y = Math.Max(0, pos / 3 * (3508 - bitmap.Height) / 2 + (int)(offY * 300 / 2.54));
                StringBuilder raster = new StringBuilder("\x1B*p" + x + "X\x1B*p" + y + "Y\x1B*t300R\x1B*r1A");
                int rowBytes = (bitmap.Width + 7) / 8;
                for (int row = 0; row < bitmap.Height; row++)
                {
                    byte[] line = new byte[rowBytes];
                    for (int column = 0; column < bitmap.Width; column++)
                    {
                        if (bitmap.GetPixel(column, row).GetBrightness() < 0.5f)
                        {
                            line[column / 8] |= (byte)(0x80 >> (column % 8));
                        }
                    }
                    raster.Append("\x1B*b" + rowBytes + "W").Append(Latin1.GetString(line));
                }
                return raster.Append("\x1B*rB").ToString();
            }
        }
    }
}
