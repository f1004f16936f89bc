/*
 * Builds a mobile edition from a page layout in two passes: Create first translates the layout
 * into sections, pages, articles and article images, and then populates that structure with images
 * sized for the device profile. Translation only reads the layout, while population fetches images
 * through a loader that follows the current settings. Population depends on the translated
 * structure, so translation must finish first. The Populate pass reports loading progress to the
 * publisher as each page is finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using IxleRio.Utils;

using IxleRio.PressDisplay;
using IxleRio.PressDisplay.Text.Layout;
using RegionInfo = IxleRio.PressDisplay.Text.Layout.RegionInfo;

namespace IxleRio.Publishing.Mobile
{
    internal sealed class LayoutInfoAdapter : DataAdapter
    {
        #region Member Fields

        /// <summary>
        /// Cached loader that the ImageLoader property replaces whenever its kind no longer matches
        /// Settings.LoadImagesFromWeb.
        /// </summary>
        private ImageLoader _imageLoader;

        #endregion
        #region Constructors

        public LayoutInfoAdapter(Publisher publisher, IDeviceProfileSettings deviceProfile)
            :
            base(publisher, deviceProfile)
        {
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Translation must come before population, because Populate walks the pages, articles and
        /// images that Translate built.
        /// </summary>
        public MobileLayoutInfo Create(LayoutInfo layoutInfo, ClientInfo clientInfo, CultureInfo cultureInfo)
        {
            MobileLayoutInfo mobileLayoutInfo = Translate(layoutInfo, cultureInfo);
            Populate(mobileLayoutInfo, clientInfo);
            return mobileLayoutInfo;
        }

        #endregion
        #region Private Methods

        private MobileLayoutInfo Translate(LayoutInfo layoutInfo, CultureInfo cultureInfo)
        {
            MobileLayoutInfo mobileLayoutInfo =
                new MobileLayoutInfo(new IssueInfo(layoutInfo.CID, layoutInfo.IssueDate, layoutInfo.IssueVersion),
                                     layoutInfo.Title, cultureInfo, Publisher.Settings, DeviceProfile);

            // Holds the section that the previous page went into, so runs of consecutive pages
            // with the same section name share one section.
            MobileSectionInfo mobileSectionInfo = null;
            for (int index = 0; index < layoutInfo.PagesCount; index++)
            {
                PageInfo pageInfo = layoutInfo.GetPage(index);
                // Only the previous page's section is compared, so a name that comes back later
                // starts a new section: pages named A, A, B, A give sections A, B, A.
                if (mobileSectionInfo == null ||
                    !mobileSectionInfo.IsNameEqual(pageInfo.SectionName))
                {
                    mobileSectionInfo = new MobileSectionInfo(pageInfo.SectionName);
                    mobileLayoutInfo.AddSection(mobileSectionInfo);
                }

                // Each page is added both to its section and to the layout's flat page list, which
                // Populate later walks by index.
                MobilePageInfo mobilePageInfo = Translate(pageInfo);
                mobileSectionInfo.AddPage(mobilePageInfo);
                mobileLayoutInfo.AddPage(mobilePageInfo);
            }

            return mobileLayoutInfo;
        }

        /// <summary>
        /// Page size is truncated to int, so a width of 612.9 becomes 612.
        /// </summary>
        private MobilePageInfo Translate(PageInfo pageInfo)
        {
            MobilePageInfo mobilePageInfo =
                new MobilePageInfo(pageInfo.PageNumber, pageInfo.PageName,
                                   (int)pageInfo.Rect.Width,
                                   (int)pageInfo.Rect.Height);

            // Only RegionInfo items with the ItemOfInterest, Story or Ad role can become articles;
            // all other items are skipped.
            IEnumerator enumerator = pageInfo.EnumChildrenHierarchy();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current is RegionInfo)
                {
                    RegionInfo regionInfo = (RegionInfo)enumerator.Current;
                    if (regionInfo.Role == RegionRole.ItemOfInterest ||
                        regionInfo.Role == RegionRole.Story ||
                        regionInfo.Role == RegionRole.Ad)
                    {
                        // Both title and text must have non-whitespace content, so a titled region
                        // without body text, or a body without a title, produces no article.
                        if (regionInfo.Title != null && regionInfo.Title.Trim().Length > 0 &&
                            regionInfo.Text != null && regionInfo.Text.Trim().Length > 0)
                        {
                            mobilePageInfo.AddArticle(TranslateAsArticle(regionInfo));
                        }
                    }
                }
            }

            return mobilePageInfo;
        }

        private MobileArticleInfo TranslateAsArticle(RegionInfo regionInfo)
        {
            // A continuation link that is not a RegionInfo is treated like no link, and its GUID
            // becomes Guid.Empty while the page number is still passed on.
            RegionInfo continuedFrom = regionInfo.ContinuedFrom as RegionInfo;
            RegionInfo continuedOn = regionInfo.ContinuedOn as RegionInfo;

            MobileArticleInfo mobileArticleInfo =
                new MobileArticleInfo(regionInfo.PermanentGuid, regionInfo.Title, regionInfo.Subtitle,
                                      regionInfo.Byline, regionInfo.Copyright, regionInfo.Annotation,
                                      regionInfo.Text, regionInfo.ContinuedFromPage,
                                      continuedFrom != null ? continuedFrom.PermanentGuid : Guid.Empty,
                                      regionInfo.ContinuedOnPage,
                                      continuedOn != null ? continuedOn.PermanentGuid : Guid.Empty,

                                      (int)regionInfo.Rect.X,
                                      (int)regionInfo.Rect.Y,
                                      (int)regionInfo.Rect.Width,
                                      (int)regionInfo.Rect.Height);

            // Image candidates are found among this region's RegionInfo items with the Image or
            // Matrixed role.
            IEnumerator enumerator = regionInfo.EnumChildrenHierarchy();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current is RegionInfo)
                {
                    RegionInfo imageRegionInfo = (RegionInfo)enumerator.Current;
                    if (imageRegionInfo.Role == RegionRole.Image ||
                        imageRegionInfo.Role == RegionRole.Matrixed)
                    {
                        // Regions whose rectangle is null, invalid or empty are dropped before any
                        // scale is worked out from their size.
                        if (imageRegionInfo.Rect != null &&
                            !imageRegionInfo.Rect.IsInvalid &&
                            !imageRegionInfo.Rect.IsEmpty)
                        {
                            MobileArticleImageInfo mobileImageInfo = TranslateAsImage(imageRegionInfo);
                            // The scale is computed from the profile's preferred width and maximum
                            // height. Images that would need a scale above
                            // Settings.MaxArticleImageScale are left out of the article.
                            short imageScale =
                                mobileImageInfo.CalculateScale(DeviceProfile.ArticleImagePreferredWidth,
                                                               DeviceProfile.ArticleImageMaxHeight);
                            if (imageScale <= Settings.MaxArticleImageScale)
                            {
                                mobileArticleInfo.AddImage(mobileImageInfo);
                            }
                        }
                    }
                }
            }

            return mobileArticleInfo;
        }

        private MobileArticleImageInfo TranslateAsImage(RegionInfo imageRegionInfo)
        {
            return new MobileArticleImageInfo(imageRegionInfo.RegionGuid, imageRegionInfo.RegionId,
                                              imageRegionInfo.Text, imageRegionInfo.Byline,
                                              (int)imageRegionInfo.Rect.Width,
                                              (int)imageRegionInfo.Rect.Height);
        }

        #endregion
        #region Populate Methods

        /// <summary>
        /// The layout must contain at least one page, because the cover size is taken from page
        /// index 0.
        /// </summary>
        private void Populate(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo)
        {
            // The first report marks the start of loading as step 0 of 1, before the cover is
            // requested.
            Publisher.ReportProgress(ProgressEventType.LoadingData, 0, 1);
            MobilePageInfo firstPage = mobileLayoutInfo.GetPage(0);

            // The cover is loaded as page number 1 and scaled so that the first page's height fits
            // DeviceProfile.CoverImageHeight.
            mobileLayoutInfo.CoverImage = ImageLoader.LoadPage(clientInfo, mobileLayoutInfo.Issue, 1,
                CalculateScale(DeviceProfile.CoverImageHeight, firstPage.Height), firstPage.Width, firstPage.Height,
                DeviceProfile.ColorCapability);

            PopulateCSS(mobileLayoutInfo);

            // After the cover and CSS, progress counts the pages plus one step. With 3 pages the
            // reports are 1/4 and then 2/4, 3/4 and 4/4 as each page completes.
            Publisher.ReportProgress(ProgressEventType.LoadingData, 1, mobileLayoutInfo.PageCount + 1);
            for (int index = 0; index < mobileLayoutInfo.PageCount; index++)
            {
                Populate(mobileLayoutInfo.GetPage(index), clientInfo);
                Publisher.ReportProgress(ProgressEventType.LoadingData, index + 2, mobileLayoutInfo.PageCount + 1);
            }
        }

        private void Populate(MobilePageInfo mobilePageInfo, ClientInfo clientInfo)
        {
            // A positive section start height takes priority. For a page that both starts a
            // section and has no articles, the empty page height is never used. A value of zero or
            // less turns an override off.
            int height = DeviceProfile.PageImageHeight;
            if (DeviceProfile.SectionStartPageImageHeight > 0 &&
                mobilePageInfo.IsSectionStart)
            {
                height = DeviceProfile.SectionStartPageImageHeight;
            }
            else if (DeviceProfile.EmptyPageImageHeight > 0 &&
                     mobilePageInfo.Articles.Count == 0)
            {
                height = DeviceProfile.EmptyPageImageHeight;
            }

            // The page image is scaled so that the page's height maps to the chosen height.
            mobilePageInfo.PageImage = ImageLoader.LoadPage(clientInfo, mobilePageInfo.MobileLayoutInfo.Issue,
                                                            mobilePageInfo.PageNumber,
                                                            CalculateScale(height, mobilePageInfo.Height),
                                                            mobilePageInfo.Width, mobilePageInfo.Height,
                                                            DeviceProfile.ColorCapability);
            // The thumbnail is scaled by width, not height, against
            // DeviceProfile.PageThumbnailWidth.
            mobilePageInfo.PageThumbnailImage = ImageLoader.LoadThumbnail(clientInfo,
                                                                          mobilePageInfo.MobileLayoutInfo.Issue,
                                                                          mobilePageInfo.PageNumber,
                                                                          CalculateScale(
                                                                              DeviceProfile.PageThumbnailWidth,
                                                                              mobilePageInfo.Width),
                                                                          mobilePageInfo.Width, mobilePageInfo.Height,
                                                                          DeviceProfile.ColorCapability);

            foreach (MobileArticleInfo mobileArticleInfo in mobilePageInfo.Articles)
            {
                Populate(mobileArticleInfo, clientInfo);
            }
        }

        /// <summary>
        /// Loads one article's images after its thumbnail step. Each image reaches its layout's
        /// issue through the article and page that hold it.
        /// </summary>
        private void Populate(MobileArticleInfo mobileArticleInfo, ClientInfo clientInfo)
        {
            CreateArticleThumbnail(mobileArticleInfo);

            if (mobileArticleInfo.ImageCount > 0)
            {
                foreach (MobileArticleImageInfo mobileArticleImageInfo in mobileArticleInfo.Images)
                {
                    // The scale is computed again with the same profile values used when images
                    // were filtered in TranslateAsArticle, so the loaded size matches the one that
                    // passed the MaxArticleImageScale check.
                    mobileArticleImageInfo.Image =
                        ImageLoader.LoadArticleImage(clientInfo, mobileArticleImageInfo.MobileArticleInfo.MobilePageInfo.MobileLayoutInfo.Issue,
                                                                 mobileArticleImageInfo.Guid,
                                                                 mobileArticleImageInfo.CalculateScale(
                                                                     DeviceProfile.ArticleImagePreferredWidth,
                                                                     DeviceProfile.ArticleImageMaxHeight),
                                                                 mobileArticleImageInfo.RegionId,
                                                                 mobileArticleImageInfo.Width,
                                                                 mobileArticleImageInfo.Height,
                                                                 DeviceProfile.ColorCapability);
                }
            }
        }


        /// <summary>
        /// Settings.LoadImagesFromWeb is checked on every access. A cached loader of the wrong kind
        /// is replaced, so a change in that setting takes effect at the next image load.
        /// </summary>
        private ImageLoader ImageLoader
        {
            get
            {
                // The first access creates a loader based on the setting.
                if (_imageLoader == null)
                {
                    if (Settings.LoadImagesFromWeb)
                    {
                        _imageLoader = new WebImageLoader(Settings);
                    }
                    else
                    {
                        _imageLoader = new FileImageLoader(Settings);
                    }
                }
                else if (_imageLoader is FileImageLoader)
                {
                    // A cached file loader is replaced by a web loader once loading from the web
                    // is turned on.
                    if (Settings.LoadImagesFromWeb)
                    {
                        _imageLoader = new WebImageLoader(Settings);
                    }
                }
                else if (!Settings.LoadImagesFromWeb)
                {
                    // A cached loader that is not a file loader is replaced by a file loader when
                    // loading from the web is turned off.
                    _imageLoader = new FileImageLoader(Settings);
                }

                return _imageLoader;
            }
        }

        #endregion
    }
}
