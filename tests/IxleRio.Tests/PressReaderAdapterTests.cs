/*
 * Loads the sample export through PressReaderAdapter, with the ePub publisher's settings and the
 * tablet profile. It checks the resulting layout model: client details, issue metadata, sections,
 * pages, articles and their images, continuation links, and the previous and next navigation
 * across pages. Page and article lookups by position are zero-based.
 */
using System;
using System.Linq;
using IxleRio.Publishing.Mobile;
using Xunit;

namespace IxleRio.Tests
{
    public class PressReaderAdapterTests
    {
        /// <summary>
        /// Each call loads the export afresh, so the two tests share no layout objects.
        /// </summary>
        private static MobileLayoutInfo LoadSample(out ClientInfo clientInfo)
        {
            Publisher publisher = new EpubPublisher(Sample.LoadSettings());
            MobileLayoutInfo layout;
            new PressReaderAdapter(publisher, publisher.Settings.DeviceProfiles.Get("tablet")).Load(Sample.Export, out layout, out clientInfo);
            return layout;
        }

        [Fact]
        public void ReadsTheExportIntoSectionsPagesAndArticles()
        {
            ClientInfo client;
            MobileLayoutInfo layout = LoadSample(out client);

            Assert.Equal("Ann Reader", client.FullName);
            Assert.Equal("ann.reader@example.com", client.Email);
            Assert.Equal("smpl2026121800000001001001", layout.Issue);
            Assert.Equal("en", layout.Language);
            Assert.Equal(new[] { "News", "Sport" }, layout.Sections.Select(s => s.SectionName));
            Assert.Equal(new[] { "A1", "A2", "B1", "B2" }, layout.Pages.Select(p => p.PageName));
            // Page index 2 is B1, the first page of the second section.
            Assert.True(layout.GetPage(2).IsSectionStart);

            // the caption and the titled region without text are skipped; the image regions become article images
            MobilePageInfo page1 = layout.GetPage(0);
            Assert.Equal(new[] { "Harbour bridge reopens after two years of repairs", "Council votes on next year's budget", "Winter sale at Marlow's" },
                         page1.Articles.Select(a => a.Title));
            // Each count is the number of image regions taken into that article.
            Assert.Equal(new[] { 1, 1, 0 }, page1.Articles.Select(a => a.ImageCount));
            Assert.Equal("The first cars cross the harbour bridge at dawn.", page1.GetArticle(0).Images.Single().Text);
            // B2 has no articles in the sample, so the last article of B1 has no successor.
            Assert.Empty(layout.GetPage(3).Articles);

            // the continued story is linked both ways
            MobileArticleInfo first = page1.GetArticle(0), rest = layout.GetPage(2).GetArticle(0);
            Assert.Same(rest, first.ContinuedOn);
            Assert.Same(first, rest.ContinuedFrom);
            // The chain starts at the first part even when asked from the continuation.
            Assert.Equal(new[] { first, rest }, rest.GetContinuationChain());
        }

        [Fact]
        public void PagesAndArticlesNavigate()
        {
            ClientInfo client;
            MobileLayoutInfo layout = LoadSample(out client);
            MobilePageInfo page1 = layout.GetPage(0), page2 = layout.GetPage(1), page3 = layout.GetPage(2), page4 = layout.GetPage(3);

            Assert.Null(page1.PreviousPage);
            Assert.Same(page2, page1.NextPage);
            Assert.Same(page3, page4.PreviousPage);
            Assert.Null(page4.NextPage);

            // NumberOnPage counts from 1, while GetArticle takes a zero-based index.
            Assert.Equal(2, page1.GetArticle(1).NumberOnPage);
            Assert.Same(page1.GetArticle(2), page1.GetArticle(1).NextArticle);
            // NextArticle crosses page boundaries: A1's last article leads to A2's first.
            Assert.Same(page2.GetArticle(0), page1.GetArticle(2).NextArticle);
            Assert.Same(page1.GetArticle(2), page2.GetArticle(0).PreviousArticle);
            Assert.Null(page1.GetArticle(0).PreviousArticle);
            // B1's last article has no next article, because page B2 has no articles.
            Assert.Null(page3.GetArticle(1).NextArticle);

            Assert.Same(page3.GetArticle(1), page3.GetArticle(new Guid("b1aaee3a-5f54-4073-9b0f-05022f03a8f9")));
            // An unknown id yields null rather than an exception.
            Assert.Null(page3.GetArticle(Guid.Empty));
            Assert.Equal("Page B1", page3.Title);
            Assert.Equal("p03/page.xhtml", page3.MarkupFileUrl);
            // Two images, matching the per-article counts 1 + 1 + 0 on this page.
            Assert.Equal(2, page1.ArticleImages.Count);
        }
    }
}
