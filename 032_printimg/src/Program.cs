using LANDETRO.Common.Logging;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

namespace print_img
{
    class Program
    {
        /// <summary>
        /// print given image.
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            var logger = LogManager.GetLogger("print_img");
            // Arguments are joined with spaces so a path split on its spaces still forms one file
            // name.
            var arg = String.Join(" ", args);
            logger.Info("Printing: " + arg);
            if (! File.Exists(arg))
            {
                logger.Error(arg + " path does not exists!");
                return;
            }
            PrintDocument pd = new PrintDocument();
            pd.PrintPage += (s, a) =>
            {
                Image img = Image.FromFile(arg);
                Rectangle m = a.MarginBounds;

                if (img.Width > m.Width || img.Height > m.Height) // image does not fit
                {
                    double widthRatio = (double)m.Width / (double)img.Width;
                    double heightRatio = (double)m.Height / (double)img.Height;
                    // Use the smaller ratio so both sides fit inside the margins and the aspect
                    // ratio is kept. Example: a 2000x1000 image in a 500x800 margin gives ratios
                    // 0.25 and 0.8, so it draws at 500x250.
                    double ratio = widthRatio < heightRatio ? widthRatio : heightRatio;
                    m.Height = Convert.ToInt32(img.Height * ratio);
                    m.Width = Convert.ToInt32(img.Width * ratio);
                }
                else
                {
                    // Smaller images keep their natural size, anchored at the top-left margin
                    // corner.
                    m.Height = img.Height;
                    m.Width = img.Width;
                }

                a.Graphics.DrawImage(img, m);
            };
            pd.Print();
        }
    }
}
