/*
 * Describes one image inside an article: its caption, byline and pixel size, with text cleaned on
 * construction. It also gives the image a stable file name and path within the page folder, and
 * works out a percentage scale to fit the device.
 */
using System;

namespace IxleRio.Publishing.Mobile
{
    internal sealed class MobileArticleImageInfo
    {
        public MobileArticleImageInfo(Guid guid, long regionId, string text, string byline, int width, int height)
        {
            Guid = guid;
            RegionId = regionId;
            // Caption and byline are cleaned once here; the setters are private, so they cannot
            // bypass this step.
            Text = TextUtility.SanitizeText(text);
            Byline = TextUtility.SanitizeText(byline);
            Width = width;
            Height = height;
        }

        private MobileImageInfo _imageInfo;

        public MobileArticleInfo MobileArticleInfo { get; internal set; }
        public int NumberInArticle { get; internal set; }

        public Guid Guid { get; private set; }
        public long RegionId { get; private set; }
        public string Text { get; private set; }
        public string Byline { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Write-only from outside; it must be set, together with MobileArticleInfo and
        /// NumberInArticle, before ImageInfo is first read.
        /// </summary>
        internal ExternalImage Image { private get; set; }
        public MobileImageInfo ImageInfo
        {
            get
            {
                // Built on first read and cached, so later changes to the page, article number or
                // image do not change the name or path.
                if (_imageInfo == null)
                {
                    // Page 3, article 2, image 1 gives "art_3_2_1", and the path is
                    // "<PageFileName>/art_3_2_1.<Extension>".
                    string name = string.Format("art_{0}_{1}_{2}", MobileArticleInfo.MobilePageInfo.PageNumber, MobileArticleInfo.NumberOnPage, NumberInArticle);
                    string localPath = string.Format("{0}/{1}.{2}", MobileArticleInfo.MobilePageInfo.PageFileName, name, Image.Extension);
                    _imageInfo = new MobileImageInfo(Image, name, localPath);
                }
                return _imageInfo;
            }
        }

        /// <summary>
        /// Returns the smaller of two whole percentages so that the image meets both limits. For a
        /// 400x300 image with a preferred width of 200 and a maximum height of 300: scaleW =
        /// floor(20000/400) = 50, scaleH = floor(30000/300) = 100, result 50.
        /// </summary>
        public short CalculateScale(int preferredWidth, int maximumHeight)
        {
            short scaleW = (short)Math.Floor(preferredWidth * 100d / Width);
            short scaleH = (short)Math.Floor(maximumHeight * 100d / Height);

            return Math.Min(scaleW, scaleH);
        }
    }
}
