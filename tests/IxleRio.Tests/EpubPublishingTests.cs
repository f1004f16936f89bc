/*
 * Checks the EPUB output end to end: the sample issue is published for the "tablet" profile, the
 * archive is read into a name-to-bytes map, and its mimetype, package metadata, page markup,
 * images and progress events are checked. A second check expects an ApplicationException naming
 * the configuration section when no settings are given. Tests in this assembly run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using IxleRio.Publishing.Mobile;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxleRio.Tests
{
    public class EpubPublishingTests
    {
        /// <summary>
        /// Reads the whole archive into memory by entry name; a name that appears twice would make
        /// Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<string, byte[]> ReadEntries(byte[] epub)
        {
            Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
            using (ZipFile zip = new ZipFile(new MemoryStream(epub)))
            {
                foreach (ZipEntry entry in zip)
                {
                    using (Stream stream = zip.GetInputStream(entry))
                    using (MemoryStream data = new MemoryStream())
                    {
                        // Each entry is copied out while the archive is still open, because the
                        // input stream reads from it.
                        stream.CopyTo(data);
                        entries.Add(entry.Name, data.ToArray());
                    }
                }
            }
            return entries;
        }

        [Fact]
        public void PublishesTheSampleToEpubWithProgress()
        {
            EpubPublisher publisher = new EpubPublisher(Sample.LoadSettings());
            List<ProgressChangedEventArgs> progress = new List<ProgressChangedEventArgs>();
            publisher.ProgressChanged += (sender, e) => progress.Add(e);

            Dictionary<string, byte[]> entries = ReadEntries(Sample.Publish(publisher, "tablet"));

            Assert.Equal("application/epub+zip", Encoding.ASCII.GetString(entries["mimetype"]));
            string opf = Encoding.UTF8.GetString(entries["OEBPS/content.opf"]);
            Assert.Contains("<dc:title>The Sample Courier (18 Dec 2026)</dc:title>", opf);
            // Matches MarkupFileUrl for page 4.
            Assert.Contains("href=\"p04/page.xhtml\"", opf);
            // The identifier is the issue code in the same 26-character form that IxleRioTests
            // builds.
            Assert.Contains("<dc:identifier id=\"issue\">smpl2026121800000001001001</dc:identifier>", opf);
            Assert.Contains("name=\"dtb:uid\" content=\"smpl2026121800000001001001\"", Encoding.UTF8.GetString(entries["OEBPS/toc.ncx"]));
            string page1 = Encoding.UTF8.GetString(entries["OEBPS/p01/page.xhtml"]);
            Assert.Contains("Harbour bridge reopens after two years of repairs", page1);
            Assert.Contains("A festival to mark the reopening", page1);
            // The markup names article images by bare file name because they share the page's
            // folder.
            Assert.Contains("src=\"art_1_1_1.jpg\"", page1);
            // The ">" is escaped as "&gt;" in the XHTML text.
            Assert.Contains("Go to page A2 &gt;", page1);
            // No HTML entry may keep an unfilled "{0}" format placeholder.
            Assert.DoesNotContain(entries, entry => entry.Key.EndsWith("html") && Encoding.UTF8.GetString(entry.Value).Contains("{0}"));
            Assert.Contains("exclusively for your personal use", Encoding.UTF8.GetString(entries["OEBPS/toc.xhtml"]));
            Assert.True(Sample.IsSampleImage(entries["OEBPS/p01/page_1.jpg"]));
            Assert.True(Sample.IsSampleImage(entries["OEBPS/p01/art_1_1_1.jpg"]));

            // Progress must start with DataLoadStarted, end with OutputFinished and report data
            // loading at 100 percent.
            Assert.Equal(ProgressEventType.DataLoadStarted, progress.First().ProgressEventType);
            Assert.Equal(ProgressEventType.OutputFinished, progress.Last().ProgressEventType);
            Assert.Contains(progress, e => e.ProgressEventType == ProgressEventType.LoadingData && e.Percentage == 100);
        }

        [Fact]
        public void PublisherWithoutSettingsUsesTheConfiguration()
        {
            // the tests' configuration has no publisher section
            ApplicationException error = Assert.Throws<ApplicationException>(() => new EpubPublisher());
            Assert.Contains("IxleRio/mobilePublisher", error.Message);
        }
    }
}
