/*
 * Base for adapters that turn publisher data into mobile layout content for one device profile,
 * sharing the logger, publisher settings and device profile set in the constructor. For article
 * thumbnails, it copies the page thumbnail, greys out everything outside the article's rectangle
 * and frames the article in a colour chosen by the device's colour capability. It also loads base,
 * device and language CSS into a layout. It then scans that CSS with configured regexes, keeping
 * the font and image file names that exist on disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using IxleRio.Publishing.Mobile;

namespace IxleRio.Publishing.Mobile
{
    internal abstract class DataAdapter
    {
        protected DataAdapter(Publisher publisher, IDeviceProfileSettings deviceProfile)
        {
            Log = LogManager.GetLogger(typeof(DataAdapter));
            this.Publisher = publisher;
            DeviceProfile = deviceProfile;
        }

        protected ILog Log { get; private set; }

        protected Publisher Publisher { get; private set; }

        protected IDeviceProfileSettings DeviceProfile { get; private set; }

        protected IPublisherSettings Settings { get { return Publisher.Settings; } }

        /// <summary>
        /// Works on a clone, so the page thumbnail held by MobilePageInfo keeps its bytes.
        /// ShadeArticleArea then overwrites the clone's Data in place.
        /// </summary>
        protected void CreateArticleThumbnail(MobileArticleInfo mobileArticleInfo)
        {
            var image = (ExternalImage)mobileArticleInfo.MobilePageInfo.PageThumbnailImageInfo.Image.Clone();

            ShadeArticleArea(image, mobileArticleInfo);

            mobileArticleInfo.ArticleThumbnail = image;
        }

        /// <summary>
        /// Any exception, such as undecodable image data, is logged and swallowed, and the
        /// thumbnail keeps its original data. PNG sources return early, so they are also left
        /// unshaded.
        /// </summary>
        private void ShadeArticleArea(ExternalImage thumbnail, MobileArticleInfo mobileArticleInfo)
        {
            try
            {
                const int ROUND_CORNER_DELTA = 0;

                using (var stream = new MemoryStream(thumbnail.Data))
                {
                    using var origImage = (Bitmap)Image.FromStream(stream);

                    if (origImage.RawFormat.Equals(ImageFormat.Png))
                    {
                        return;
                    }

                    using var graphics = Graphics.FromImage(origImage);

                    // Article coordinates are in page units, and this factor maps them to
                    // thumbnail pixels. Example: a 200-pixel-wide thumbnail of a 1000-unit page
                    // gives 0.2, so X=250 becomes 50 and a width of 301 becomes ceiling(60.2)=61.
                    // Left and top are floored and kept at 1 or more.
                    double imageScaleFactor = (double)thumbnail.Width / mobileArticleInfo.MobilePageInfo.Width;
                    var regionRectangle = new Rectangle(
                        Math.Max((int)Math.Floor(mobileArticleInfo.X * imageScaleFactor), 1),
                        Math.Max((int)Math.Floor(mobileArticleInfo.Y * imageScaleFactor), 1), 
                        (int)Math.Ceiling(mobileArticleInfo.Width * imageScaleFactor),
                        (int)Math.Ceiling(mobileArticleInfo.Height * imageScaleFactor));

                    // ensure rectangle never exceeds image
                    if (regionRectangle.Left + regionRectangle.Width >= thumbnail.Width - 1)
                    {
                        // Clipping leaves a 2-pixel margin at the right and bottom. With a
                        // thumbnail width of 200 and a left of 50, any width of 149 or more is cut
                        // to 148, giving Right=198. The height clip below works the same way.
                        regionRectangle.Width = (thumbnail.Width - regionRectangle.Left - 2);
                    }
                    if (regionRectangle.Top + regionRectangle.Height >= thumbnail.Height - 1)
                    {
                        regionRectangle.Height = (thumbnail.Height - regionRectangle.Top - 2);
                    }

                    // Builds up to four shading bands around the region. Top and bottom bands span
                    // the full width. Left and right bands span only from sideTop to sideBottom,
                    // so corners are not filled twice with the semi-transparent brush. sideTop and
                    // sideBottom stay at the image edges when no top or bottom band is added.
                    var rects = new List<Rectangle>();
                    int sideTop = 0;
                    int sideBottom = thumbnail.Height;

                    // top
                    if (regionRectangle.Top > ROUND_CORNER_DELTA)
                    {
                        rects.Add(new Rectangle(0, 0, thumbnail.Width, regionRectangle.Top));
                        sideTop = regionRectangle.Top;
                    }

                    // bottom
                    if (regionRectangle.Bottom < thumbnail.Height - ROUND_CORNER_DELTA)
                    {
                        rects.Add(new Rectangle(0, regionRectangle.Bottom, thumbnail.Width, thumbnail.Height - regionRectangle.Bottom));
                        sideBottom = regionRectangle.Bottom;
                    }

                    // left
                    if (regionRectangle.Left > ROUND_CORNER_DELTA)
                    {
                        rects.Add(new Rectangle(0, sideTop, regionRectangle.Left, sideBottom - sideTop));
                    }

                    // right
                    if (regionRectangle.Right < thumbnail.Width - ROUND_CORNER_DELTA)
                    {
                        rects.Add(new Rectangle(regionRectangle.Right, sideTop, thumbnail.Width - regionRectangle.Right, sideBottom - sideTop));
                    }

                    if (rects.Count > 0)
                    {
                        // Gray at alpha 128 blends half over the existing pixels, so the page
                        // outside the article stays visible but dimmed.
                        using var shade = new SolidBrush(Color.FromArgb(128, Color.Gray));
                        graphics.FillRectangles(shade, rects.ToArray());
                    }

                    using Pen highlightFrame = (this.DeviceProfile.ColorCapability == ColorCapability.Color) ? new Pen(Color.OrangeRed, 2.0f) : new Pen(Color.Black, 3.0f);
                    // Colour devices get a 2-pixel OrangeRed frame, others a 3-pixel black frame.
                    // It is drawn after the shading, so the frame itself is not dimmed.
                    graphics.DrawRectangle(highlightFrame, regionRectangle);

                    using (var newstream = new MemoryStream())
                    {
                        // Every shaded result is re-encoded as JPEG, whatever the source's non-PNG
                        // format was.
                        origImage.Save(newstream, ImageFormat.Jpeg);
                        thumbnail.Data = newstream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to shade area for article '{0}' on page {1}.", mobileArticleInfo.Title, mobileArticleInfo.MobilePageInfo.PageName), ex);
            }
        }

        /// <summary>
        /// Truncated percentage of new over old. For example, 150 of 200 gives 75, and 199 of 200
        /// gives 99.
        /// </summary>
        protected short CalculateScale(int newDimension, int oldDimension)
        {
            return (short) Math.Floor((newDimension*100.0)/oldDimension);
        }
        
        /// <summary>
        /// Populates the CSS from several various locations.
        /// </summary>
        /// <param name="mobileLayoutInfo">The mobile layout info.</param>
        protected void PopulateCSS(MobileLayoutInfo mobileLayoutInfo)
        {
            // Loads in the order base, device, language. LoadCSS skips a missing file without
            // logging an error, leaving the layout's CSS for that type untouched.
            LoadCSS(mobileLayoutInfo, MobileLayoutInfo.CssType.Base, Settings.BaseCssPath);
            LoadCSS(mobileLayoutInfo, MobileLayoutInfo.CssType.Device, Path.Combine(Settings.ProfilePath, DeviceProfile.CSSName + ".css"));
            LoadCSS(mobileLayoutInfo, MobileLayoutInfo.CssType.Language, Path.Combine(Settings.ProfilePath, mobileLayoutInfo.Language + ".css"));

            // The lists deduplicate by matched text. A name whose file is missing is never added,
            // so each later match checks the disk and logs the error again.
            var fonts = new List<string>();
            var images = new List<string>();
            foreach (var css in mobileLayoutInfo.CSS)
            {
                foreach (Match match in Settings.FontFileNameRegex.Matches(css))
                {
                    var fontName = match.Value;
                    if (!fonts.Contains(fontName))
                    {
                        // Only names whose file exists under FontPath end up in Fonts. Images are
                        // checked the same way against ImagePath below.
                        var fontPath = IOUtility.ResolvePath(Path.Combine(Settings.FontPath, fontName));
                        if (File.Exists(fontPath))
                        {
                            fonts.Add(fontName);
                        }
                        else
                        {
                            Log.ErrorFormat("Failed to find font {0} for {1} ({2}) at '{3}'.", fontName, mobileLayoutInfo.IssueInfo.CID, mobileLayoutInfo.Name, fontPath);
                        }
                    }
                }

                foreach (Match match in Settings.ImageFileNameRegex.Matches(css))
                {
                    var imageName = match.Value;
                    if (!images.Contains(imageName))
                    {
                        var imagePath = IOUtility.ResolvePath(Path.Combine(Settings.ImagePath, imageName));
                        if (File.Exists(imagePath))
                        {
                            images.Add(imageName);
                        }
                        else
                        {
                            Log.ErrorFormat("Failed to find image '{0}' for {1} ({2}) at '{3}'.", imageName, mobileLayoutInfo.IssueInfo.CID, mobileLayoutInfo.Name, imagePath);
                        }
                    }
                }
            }

            // Replaces both lists on the layout rather than merging with earlier values.
            mobileLayoutInfo.Fonts = fonts;
            mobileLayoutInfo.StandardImages = images;
        }

        private void LoadCSS(MobileLayoutInfo mobileLayoutInfo,
                               MobileLayoutInfo.CssType cssType,
                               string cssPath)
        {
            // The path is resolved before the existence check, so the debug line shows the
            // resolved path.
            cssPath = IOUtility.ResolvePath(cssPath);
            Log.Debug("Loading CSS from " + cssPath);
            if (File.Exists(cssPath))
            {
                mobileLayoutInfo.SetCSS(cssType, File.ReadAllText(cssPath));
            }
        }
    }
}
