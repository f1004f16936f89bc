/*
 * Keeps one page of a mobile edition: its number, name, size and articles, the layout and section
 * it belongs to, and its page and thumbnail images. Articles enter only through AddArticle, which
 * links each one back to the page and numbers it. Previous and next pages are found from the
 * page's position in the layout's Pages, and Title reads the layout's culture, so MobileLayoutInfo
 * must be set before any of these is read. The image infos are made on first read from PageImage
 * and PageThumbnailImage, with paths inside the page's folder.
 */
using System;
using System.Collections.Generic;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Represents a page of a mobile publication with its articles and images.
    /// </summary>
    internal sealed class MobilePageInfo
    {
        /// <summary>
        /// Adding order is the articles' order on the page; NumberOnPage is 1-based while
        /// GetArticle(int) is 0-based.
        /// </summary>
        private List<MobileArticleInfo> _articles;
        /// <summary>
        /// Made on the first read after PageImage is set and then kept, so a later change to
        /// PageImage does not reach it.
        /// </summary>
        private MobileImageInfo _pageImageInfo;
        private MobileImageInfo _pageThumbnailImageInfo;

        public MobilePageInfo(int pageNumber, string pageName, int width, int height)
        {
            PageNumber = pageNumber;
            PageName = pageName;
            Width = width;
            Height = height;
            _articles = new List<MobileArticleInfo>();
        }

        public MobileLayoutInfo MobileLayoutInfo { get; internal set; }

        public MobileSectionInfo MobileSectionInfo { get; internal set; }

        public bool IsSectionStart { get; internal set; }

        public int PageNumber { get; private set; }

        public string PageName { get; private set; }

        public string PageDisplayName
        {
            // A page with no name, such as page 4 with a null or empty name, shows "4".
            get { return string.IsNullOrEmpty(PageName) ? PageNumber.ToString() : PageName; }
        }

        public string Title
        {
            // Reads MobileLayoutInfo.CultureInfo, so it throws NullReferenceException until the
            // page is put in a layout; for page "A2" it gives the localized word for "Page", a
            // space and "A2".
            get { return ResourceManager.GetString("Page", MobileLayoutInfo.CultureInfo) + " " + PageDisplayName; }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        #region Articles

        public ICollection<MobileArticleInfo> Articles
        {
            // Callers get a read-only wrapper, so new articles must go through AddArticle, which
            // keeps back links and numbers right.
            get { return _articles.AsReadOnly(); }
        }

        internal void AddArticle(MobileArticleInfo mobileArticleInfo)
        {
            _articles.Add(mobileArticleInfo);
            mobileArticleInfo.MobilePageInfo = this;
            // The number is the count after the add, so the third article added gets 3. Adding the
            // same article twice lists it twice and leaves it with the later number.
            mobileArticleInfo.NumberOnPage = _articles.Count;
        }

        public MobileArticleInfo GetArticle(int index)
        {
            // Zero-based; an index out of range throws ArgumentOutOfRangeException from the list.
            return _articles[index];
        }

        public MobileArticleInfo GetArticle(Guid guid)
        {
            // Gives null when no article has the guid, and the first one found when several do.
            return _articles.Find(article => article.Guid == guid);
        }

        #endregion

        #region Navigation

        public MobilePageInfo PreviousPage
        {
            get
            {
                int index = IndexInLayout;
                // Index 0 (first page) and -1 (page not in the layout) both give null.
                return index > 0 ? MobileLayoutInfo.GetPage(index - 1) : null;
            }
        }

        public MobilePageInfo NextPage
        {
            get
            {
                int index = IndexInLayout;
                // With 10 pages the last page has index 9, which is not below 10 - 1, so it gives
                // null, as does a page not found (-1).
                return index >= 0 && index < MobileLayoutInfo.PageCount - 1 ? MobileLayoutInfo.GetPage(index + 1) : null;
            }
        }

        private int IndexInLayout
        {
            // Copies Pages on every read and searches it, so each navigation call walks the whole
            // layout. The class does not override Equals, so the match is by reference and gives
            // -1 when this page is not in the list.
            get { return new List<MobilePageInfo>(MobileLayoutInfo.Pages).IndexOf(this); }
        }

        #endregion

        #region Images and files

        /// <summary>
        /// Only this class reads it; others set it for PageImageInfo to use.
        /// </summary>
        internal ExternalImage PageImage { private get; set; }

        internal ExternalImage PageThumbnailImage { private get; set; }

        public MobileImageInfo PageImageInfo
        {
            get
            {
                // While no image is set the result is null, and creation is tried again on the
                // next read.
                if (_pageImageInfo == null && PageImage != null)
                    _pageImageInfo = CreateImageInfo(PageImage, "page_" + PageNumber);
                return _pageImageInfo;
            }
        }

        public MobileImageInfo PageThumbnailImageInfo
        {
            get
            {
                if (_pageThumbnailImageInfo == null && PageThumbnailImage != null)
                    _pageThumbnailImageInfo = CreateImageInfo(PageThumbnailImage, "thumb_" + PageNumber);
                return _pageThumbnailImageInfo;
            }
        }

        /// <summary>
        /// The images of every article on the page.
        /// </summary>
        public ICollection<MobileImageInfo> ArticleImages
        {
            get
            {
                // A new list is built on each read, article by article in page order, skipping
                // articles with no images.
                List<MobileImageInfo> images = new List<MobileImageInfo>();
                foreach (MobileArticleInfo article in _articles)
                {
                    if (article.ImageCount > 0)
                    {
                        foreach (MobileArticleImageInfo image in article.Images)
                            images.Add(image.ImageInfo);
                    }
                }
                return images;
            }
        }

        /// <summary>
        /// The page's folder in the publication, which is also its XML id, such as "p05".
        /// </summary>
        public string PageFileName
        {
            // The "00" format pads to two digits: page 5 gives "p05", page 123 gives "p123".
            get { return "p" + PageNumber.ToString("00"); }
        }

        /// <summary>
        /// The page's markup in its folder; it names its images by bare file name.
        /// </summary>
        public string MarkupFileUrl
        {
            // For page 4 this is "p04/page.xhtml".
            get { return PageFileName + "/page.xhtml"; }
        }

        private MobileImageInfo CreateImageInfo(ExternalImage image, string name)
        {
            // The path is relative to the publication root; page 1's thumbnail with extension
            // "jpg" gives "p01/thumb_1.jpg".
            return new MobileImageInfo(image, name, string.Format("{0}/{1}.{2}", PageFileName, name, image.Extension));
        }

        #endregion
    }
}
