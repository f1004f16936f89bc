/*
 * Stand-in for the outside document server (IxleRio.PressDisplay.DocServer). It draws the page and
 * region images of an issue from a folder of source images, named by the appSettings key
 * "ImageServer.SourcePath": <path>/<issue>/page<number>.jpg and <path>/<issue>/<region guid>.jpg,
 * each at 100 percent. The drawn image is written to a temporary file whose path is returned.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace IxleRio.PressDisplay.DocServer
{
    public static class ImageServer
    {
        /// <summary>
        /// Draws a page at scale percent; the four -1 values ask for the whole page, others for a part of it.
        /// </summary>
        public static string GetImage(string issue, int pageNumber, int x, int y, int width, int height, short scale, TimeSpan timeout)
        {
            Rectangle? part = width < 0 ? (Rectangle?)null : new Rectangle(x, y, width, height);
            return Draw(issue, "page" + pageNumber, part, scale);
        }

        /// <summary>
        /// Draws the region with the given guid at scale percent.
        /// </summary>
        public static string GetImage(string regionGuid, short scale, TimeSpan timeout, string issue, long? regionId)
        {
            return Draw(issue, new Guid(regionGuid).ToString(), null, scale);
        }

        private static string Draw(string issue, string name, Rectangle? part, short scale)
        {
            string sourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ImageServer.SourcePath"] ?? "", issue, name + ".jpg");
            if (!File.Exists(sourcePath))
            {
                throw new FileNotFoundException(string.Format("Image '{0}' of issue '{1}' is not found.", name, issue), sourcePath);
            }

            using (Bitmap source = new Bitmap(sourcePath))
            {
                Rectangle area = part ?? new Rectangle(0, 0, source.Width, source.Height);
                string outputPath = Path.Combine(Path.GetTempPath(), "ImageServer", issue,
                    string.Format("{0}_{1}_{2}_{3}_{4}_{5}.jpg", name, area.X, area.Y, area.Width, area.Height, scale));
                Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
                using (Bitmap image = new Bitmap(area.Width * scale / 100, area.Height * scale / 100))
                {
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        graphics.DrawImage(source, new Rectangle(0, 0, image.Width, image.Height), area, GraphicsUnit.Pixel);
                    }
                    image.Save(outputPath, ImageFormat.Jpeg);
                }
                return outputPath;
            }
        }
    }
}
