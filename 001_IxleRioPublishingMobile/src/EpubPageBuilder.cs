/*
 * Produces the XHTML markup for one edition page. Build starts the document and links the
 * stylesheets, then adds a page container holding header navigation and the page image, followed
 * by one link and one cropped abstract per article; each article's full section is added to the
 * body after the container. BuildArticle assembles an article from its header links, its title
 * area and its body, walking the continuation chain when the text is split across pages.
 * AppendArticleBody emits at most one picture and then one paragraph per non-empty line of text,
 * rewriting image paths for parts that come from other pages.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// This class implements generation of page .xhtml
    /// </summary>
    internal class EpubPageBuilder : EpubBuilder
    {
        /// <summary>
        /// Passes everything to the base builder; the only state this class adds is the static
        /// separator list.
        /// </summary>
        public EpubPageBuilder(ClientInfo clientInfo, IPublisherSettings settings, IDeviceProfileSettings deviceProfile)
            : base(clientInfo, settings, deviceProfile)
        {
        }


        public XDocument Build(MobilePageInfo mobilePageInfo)
        {
            // Starts the document with the page title before any stylesheet or body content is
            // added; the Document returned at the end is what the later calls fill.
            InitializeDocument(mobilePageInfo.Title);
            AddStylesheet("../css/style.css");
            AddStylesheet("../css/device.css");

            // The language stylesheet is linked only when the layout reports a language CSS; the
            // two other sheets are always linked.
            if (mobilePageInfo.MobileLayoutInfo.HasCSS(MobileLayoutInfo.CssType.Language))
                AddStylesheet("../css/lang.css");

            // A page with Articles.Count == 0 gets the "page-cnt-noart" class and no article links
            // below its image.
            string pageClass = mobilePageInfo.Articles.Count > 0 ? "page-cnt" : "page-cnt-noart";

            // The id "top" is the target of the "#top" link in every article header.
            var outerPageElement = new XElement(_ns + "div",
                new XAttribute("class", pageClass),
                new XAttribute("id", "top"),
                BuildLegalHeader(mobilePageInfo.MobileLayoutInfo, this.ClientInfo),
                BuildPageHeader(mobilePageInfo),
                new XElement(_ns + "img",
                    new XAttribute("src", mobilePageInfo.PageImageInfo.Name + "." + mobilePageInfo.PageImageInfo.Image.Extension),
                    new XAttribute("alt", ResourceManager.GetString("PageImageAlternativeText", mobilePageInfo.MobileLayoutInfo.CultureInfo))));

            // The container has no parent yet, so it is attached itself rather than copied, and
            // the article links added to it in the loop still end up in the document.
            Body.Add(outerPageElement);
            
            foreach (MobileArticleInfo articleDescriptor in mobilePageInfo.Articles)
            {
                // The href matches the id that BuildArticle gives the article container, so the
                // link jumps down to the full article on the same page.
                outerPageElement.Add(new XElement(_ns + "a",
                    new XAttribute("class", "page-art-title"),
                    new XAttribute("href", "#" + articleDescriptor.Anchor),
                    articleDescriptor.Title));

                // The abstract is cut to the device profile's MaxArticleAbstractWords.
                outerPageElement.Add(new XElement(_ns + "span",
                    new XAttribute("class", "page-art-abstract"),
                    TextUtility.CropText(articleDescriptor.Text, DeviceProfile.MaxArticleAbstractWords)));

                Body.Add(BuildArticle(articleDescriptor));
            }

            return Document;
        }




        /// <summary>
        /// "\r\n" comes first so a Windows line break is matched as one separator instead of "\r"
        /// followed by "\n".
        /// </summary>
        private static readonly string[] _paragraphSplitter = { "\r\n", "\r", "\n" };


        /// <summary>
        /// The contents and thumbnails links are always present; the previous and next links are
        /// left out when there is no neighbouring page. Like the stylesheet paths, every target is
        /// prefixed with "../".
        /// </summary>
        private XElement BuildPageHeader(MobilePageInfo mobilePageInfo)
        {
            var buttonPanel = new XElement(_ns + "span", new XAttribute("class", "page-btnpanel"));
            buttonPanel.Add(new XElement(_ns + "a", new XAttribute("href", "../" + mobilePageInfo.MobileLayoutInfo.TocFileUrl + "#toc"), ResourceManager.GetString("TableOfContents", mobilePageInfo.MobileLayoutInfo.CultureInfo)));
            buttonPanel.Add(new XElement(_ns + "a", new XAttribute("href", "../" + mobilePageInfo.MobileLayoutInfo.ThumbnailFileUrl), ResourceManager.GetString("ToThumbnails", mobilePageInfo.MobileLayoutInfo.CultureInfo)));

            if (mobilePageInfo.PreviousPage != null)
                buttonPanel.Add(new XElement(_ns + "a", new XAttribute("href", "../" + mobilePageInfo.PreviousPage.MarkupFileUrl), string.Format("< {0} {1}", ResourceManager.GetString("ToPage", mobilePageInfo.MobileLayoutInfo.CultureInfo), mobilePageInfo.PreviousPage.PageName)));

            if (mobilePageInfo.NextPage != null)
                buttonPanel.Add(new XElement(_ns + "a", new XAttribute("href", "../" + mobilePageInfo.NextPage.MarkupFileUrl), string.Format("{0} {1} >", ResourceManager.GetString("ToPage", mobilePageInfo.MobileLayoutInfo.CultureInfo), mobilePageInfo.NextPage.PageName)));

            return new XElement(_ns + "div",
                new XAttribute("class", "page-header"),
                buttonPanel,
                new XElement(_ns + "span", new XAttribute("class", "page-title"), mobilePageInfo.Title));
        }


        private XElement BuildArticle(MobileArticleInfo mobileArticleInfo)
        {
            // The container id is the anchor used by the page links and by other articles'
            // previous and next links. The legal header is repeated for each article, as on the
            // page.
            var articleContainerElement = new XElement(_ns + "div",
                new XAttribute("class", "art-cnt"),
                new XAttribute("id", mobileArticleInfo.Anchor),
                BuildLegalHeader(mobileArticleInfo.MobilePageInfo.MobileLayoutInfo, this.ClientInfo),
                BuildArticleHeader(mobileArticleInfo),
                BuildArticleTitleArea(mobileArticleInfo));

            // For a chain of three parts, the output is body, divider, body, divider, body; the
            // first part never gets a divider. Passing this article as the primary makes any part
            // that is not this article itself use image paths rewritten to its own page folder.
            if (mobileArticleInfo.HasContinuations)//text is divided into partitions
            {
                var continuationsChain = mobileArticleInfo.GetContinuationChain();

                for (int i = 0; i < continuationsChain.Count; i++)
                {
                    if (i > 0)
                        AppendArticleDivider(articleContainerElement, continuationsChain[i]);

                    AppendArticleBody(articleContainerElement, continuationsChain[i], mobileArticleInfo);
                }
            }
            else//text is whole, all in one piece
            {
                // The single-piece overload passes the article as its own primary, so its image
                // path stays relative to this page.
                AppendArticleBody(articleContainerElement, mobileArticleInfo);
            }

            return articleContainerElement;
        }


        private XElement BuildArticleHeader(MobileArticleInfo mobileArticleInfo)
        {
            CultureInfo cultureInfo = mobileArticleInfo.MobilePageInfo.MobileLayoutInfo.CultureInfo;

            var headerContainerElement = new XElement(_ns + "div",
                new XAttribute("class", "art-header"),
                new XElement(_ns + "a", new XAttribute("href", "#top"), ResourceManager.GetString("ToPage", cultureInfo) + " " + mobileArticleInfo.MobilePageInfo.PageDisplayName));

            headerContainerElement.Add(new XElement(_ns + "a", new XAttribute("href", "../" + mobileArticleInfo.MobilePageInfo.MobileLayoutInfo.TocFileUrl + "#toc"), ResourceManager.GetString("TableOfContents", mobileArticleInfo.MobilePageInfo.MobileLayoutInfo.CultureInfo)));

            // The previous and next links always include the other article's page file and anchor,
            // even when that article is on the same page.
            if (mobileArticleInfo.PreviousArticle != null)
                headerContainerElement.Add(new XElement(_ns + "a", new XAttribute("href", "../" + mobileArticleInfo.PreviousArticle.MobilePageInfo.MarkupFileUrl + "#" + mobileArticleInfo.PreviousArticle.Anchor), "< " + ResourceManager.GetString("PreviousArticle", cultureInfo)));

            if (mobileArticleInfo.NextArticle != null)
                headerContainerElement.Add(new XElement(_ns + "a", new XAttribute("href", "../" + mobileArticleInfo.NextArticle.MobilePageInfo.MarkupFileUrl + "#" + mobileArticleInfo.NextArticle.Anchor), ResourceManager.GetString("NextArticle", cultureInfo) + " >"));

            return headerContainerElement;
        }


        private XElement BuildArticleTitleArea(MobileArticleInfo mobileArticleInfo)
        {
            // The thumbnail is always emitted; the five text fields follow in a fixed order.
            var headerContainerElement = new XElement(_ns + "div",
                new XAttribute("class", "art-title-area"),
                new XElement(_ns + "img",
                    new XAttribute("class", "art-thumb-img"),
                    new XAttribute("src", mobileArticleInfo.ArticleThumbnailInfo.Name + "." + mobileArticleInfo.ArticleThumbnailInfo.Image.Extension),
                    new XAttribute("alt", "Article thumbnail")));

            AppendElement(headerContainerElement, "div", "title", mobileArticleInfo.Title);
            AppendElement(headerContainerElement, "div", "subtitle", mobileArticleInfo.Subtitle);
            AppendElement(headerContainerElement, "div", "annotation", mobileArticleInfo.Annotation);
            AppendElement(headerContainerElement, "span", "byline", mobileArticleInfo.Byline);
            AppendElement(headerContainerElement, "span", "copyright", mobileArticleInfo.Copyright);

            return headerContainerElement;
        }


        private void AppendArticleBody(XElement articleContainerElement, MobileArticleInfo mobileArticleInfo)
        {
            AppendArticleBody(articleContainerElement, mobileArticleInfo, mobileArticleInfo);
        }


        private void AppendArticleBody(XElement articleContainerElement, MobileArticleInfo mobileArticleInfo, MobileArticleInfo primaryMobileArticleInfo)
        {
            // The loop breaks after the first image, so an article with several images shows only
            // one.
            if (mobileArticleInfo.ImageCount > 0)
            {
                foreach (MobileArticleImageInfo articleImage in mobileArticleInfo.Images)//if there is more than 1 image, display just 1st one
                {
                    var imageContainer = new XElement(_ns + "div",
                        new XAttribute("class", "img-art"),
                        new XAttribute("style", string.Format("width:{0}px", articleImage.ImageInfo.Image.Width)));
                    articleContainerElement.Add(imageContainer);

                    AppendElement(imageContainer, "span", "img-byline", articleImage.Byline);

                    string image = articleImage.ImageInfo.Name + "." + articleImage.ImageInfo.Image.Extension;

                    // An image "pic1.jpg" from a part whose PageFileName is "p05" becomes
                    // "../p05/pic1.jpg".
                    if (mobileArticleInfo != primaryMobileArticleInfo)
                        image = "../" + mobileArticleInfo.MobilePageInfo.PageFileName + "/" + image;

                    imageContainer.Add(
                        new XElement(_ns + "img",
                            new XAttribute("src", image),
                            new XAttribute("alt", ResourceManager.GetString("ArticleImageAlternativeText", mobileArticleInfo.MobilePageInfo.MobileLayoutInfo.CultureInfo))));
                    AppendElement(imageContainer, "span", "img-text", articleImage.Text);

                    break;
                }
            }

            // With null or empty text, no paragraphs are added, but the image above is still
            // emitted.
            if (!string.IsNullOrEmpty(mobileArticleInfo.Text))
            {
                // "One\r\n\r\nTwo" yields two paragraphs, "One" and "Two"; blank lines are
                // dropped, but lines holding only spaces are kept.
                string[] articleParagraphs = mobileArticleInfo.Text.Split(_paragraphSplitter, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < articleParagraphs.Length; i++)
                {
                    var paragraph = articleParagraphs[i];
                    var xElement = new XElement(_ns + "p");

                    // The index restarts for each continuation part, so every part's first
                    // paragraph also gets the zero top margin.
                    if (i == 0)
                        xElement.Add(new XAttribute("style", "margin-top:0"));//hack for smaller devices to avoid 2 line intervals between captions and 1st paragraph

                    // The sanitized paragraph is added as text content, so LINQ to XML escapes any
                    // markup characters in it.
                    xElement.Add(TextUtility.SanitizeText(paragraph));

                    articleContainerElement.Add(xElement);
                }
            }
        }


        private void AppendArticleDivider(XElement articleContainerElement, MobileArticleInfo mobileArticleInfo)
        {
            // The divider shows the page title of the part that follows; for the title "Sport" the
            // text is "• Sport  •", with two spaces before the closing bullet.
            articleContainerElement.Add(new XElement(_ns + "div",
                new XAttribute("class", "art-divider"),
                string.Format("• {0}  •", mobileArticleInfo.MobilePageInfo.Title)));
        }
    }
}
