/*
 * Runs GetWebSiteThumbnail from the command line with six of the seven arguments, saves the
 * returned bitmap as a PNG at the seventh, and exits with 1 when no bitmap comes back.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using GetWebSiteThumb;

namespace Example
{
    class Program
    {
        // Arguments: URL, browser width, browser height, thumbnail width, thumbnail height,
        // wait seconds, output file.
        static int Main(string[] args)
        {
            // Fewer than six arguments, or a size that is not a number, throws here before any
            // page is read.
            Bitmap thumb = ClassWSThumb.GetWebSiteThumbnail(args[0], int.Parse(args[1]), int.Parse(args[2]),
                int.Parse(args[3]), int.Parse(args[4]), int.Parse(args[5]));
            if (thumb == null)
            {
                Console.WriteLine("No thumbnail came from " + args[0]);
                return 1;
            }
            thumb.Save(args[6], ImageFormat.Png);
            Console.WriteLine("Saved " + args[6] + ": " + thumb.Width + "x" + thumb.Height);
            return 0;
        }
    }
}
