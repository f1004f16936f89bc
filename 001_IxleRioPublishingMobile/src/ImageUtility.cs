/*
 * Loads images from files or streams into ExternalImage values (encoded bytes plus width, height
 * and MIME type), and uses GDI+ to create blank JPEG placeholders and text masthead JPEGs. File
 * loading goes through LoadFromStream, which re-encodes the decoded bitmap in its original format
 * and, when no content type is given, takes one from GetContentType. CreateMasthead first gets a
 * font style the family supports from GetPreferredFontStyle, then shrinks the font until the title
 * fits.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace IxleRio.Publishing.Mobile
{
    internal static class ImageUtility
    {
        public static ExternalImage LoadFromFile(string path)
        {
            // FileShare.Read lets other readers keep the file open. Closing the stream on return
            // is fine because LoadFromStream has already copied the image bytes into a
            // MemoryStream.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return LoadFromStream(fs);
            }
        }

        public static ExternalImage LoadFromStream(Stream stream)
        {
            return LoadFromStream(stream, null);
        }

        /// <summary>
        /// A null contentType means the type is detected from the decoded format; an unrecognized
        /// format gets GetContentType's placeholder string instead of an error.
        /// </summary>
        public static ExternalImage LoadFromStream(Stream stream, string contentType)
        {
            using Bitmap bitmap = new Bitmap(stream);
            if (contentType == null)
            {
                contentType = GetContentType(bitmap);
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // Saving with RawFormat keeps the source encoding, so the bytes match the detected
                // content type.
                bitmap.Save(ms, bitmap.RawFormat);
                return new ExternalImage(ms.ToArray(), bitmap.Width, bitmap.Height, contentType);
            }
        }

        /// <summary>
        /// scale is a percentage with the result rounded down; for example, scale 50 on 801x600
        /// gives 400x300. A result of zero width or height makes the Bitmap constructor throw.
        /// </summary>
        public static ExternalImage CreateImageStub(short scale, int width, int height)
        {
            width = (int)Math.Floor(width * scale / 100.0);
            height = (int)Math.Floor(height * scale / 100.0);
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Jpeg);
                return new ExternalImage(ms.ToArray(), width, height, "image/jpeg");
            }
        }

        public static ExternalImage CreateMasthead(string title, FontFamily fontFamily, int maxWidth, int maxHeight)
        {
            // Tries sizes 40, 38, and so on down to 2 points. If none fits, the loop ends at 0 and
            // the method throws.
            float fontSize = 40;
            FontStyle fontStyle = GetPreferredFontStyle(fontFamily);
            using (Bitmap bitmap = new Bitmap(maxWidth, maxHeight))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    // Pixel page units make MeasureString return pixels, which can be compared
                    // directly with maxWidth and maxHeight even though the font size is in points.
                    graphics.PageUnit = GraphicsUnit.Pixel;
                    while (fontSize > 0)
                    {
                        using (Font font = new Font(fontFamily, fontSize, fontStyle, GraphicsUnit.Point))
                        {
                            SizeF size = graphics.MeasureString(title, font);
                            if (size.Width > maxWidth || size.Height > maxHeight)
                            {
                                fontSize -= 2;
                                continue;
                            }
                            graphics.Clear(Color.White);
                            graphics.DrawString(title, font, Brushes.DarkGray, 0, 0);
                            int width = (int)Math.Ceiling(size.Width);
                            int height = (int)Math.Ceiling(size.Height);
                            // Crops the full canvas to the measured text box, rounded up, so the
                            // masthead takes the size of the text and not of the maximum
                            // rectangle.
                            using (Bitmap convertedBitmap = bitmap.Clone(new RectangleF(0, 0, width, height), bitmap.PixelFormat))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    convertedBitmap.Save(ms, ImageFormat.Jpeg);
                                    return new ExternalImage(ms.ToArray(), width, height, "image/jpeg");
                                }
                            }
                        }
                    }
                    throw new ApplicationException(String.Format("Masthead font size couldn't be determined for rectangle ({0}, {1})", maxWidth, maxHeight));
                }
            }
        }

        /// <summary>
        /// Regular is preferred, then Bold, then Italic. Underline is added whenever the family
        /// supports it, so the result can be, for example, Regular combined with Underline.
        /// </summary>
        public static FontStyle GetPreferredFontStyle(FontFamily fontFamily)
        {
            FontStyle style;
            if (fontFamily.IsStyleAvailable(FontStyle.Regular))
            {
                style = FontStyle.Regular;
            }
            else if (fontFamily.IsStyleAvailable(FontStyle.Bold))
            {
                style = FontStyle.Bold;
            }
            else if (fontFamily.IsStyleAvailable(FontStyle.Italic))
            {
                style = FontStyle.Italic;
            }
            else
            {
                throw new ArgumentException(string.Format("Font family '{0}' does not support regular, bold or italic styles.", fontFamily.Name));
            }
            if (fontFamily.IsStyleAvailable(FontStyle.Underline))
            {
                style |= FontStyle.Underline;
            }
            return style;
        }

        /// <summary>
        /// Recognizes only JPEG, GIF and PNG; any other format returns the marker string unchanged.
        /// </summary>
        public static string GetContentType(Bitmap bitmap)
        {
            string imageType = "!!!unknown!!!";
            if (bitmap.RawFormat.Equals(ImageFormat.Jpeg))
            {
                imageType = "image/jpeg";
            }
            else if (bitmap.RawFormat.Equals(ImageFormat.Gif))
            {
                imageType = "image/gif";
            }
            else if (bitmap.RawFormat.Equals(ImageFormat.Png))
            {
                imageType = "image/png";
            }
            return imageType;
        }
    }
}
