/*
 * Runs PressReaderUtility.exe as an external process through Sample.RunUtility. Each test checks
 * the exit code and the printed text. The codes are 255 for help and device listing, 2 for
 * argument and format errors, 3 when settings cannot be read, 1 when publishing fails, and 0 on
 * success. Relative paths resolve against the tests' folder, which RunUtility sets as the working
 * directory.
 */
using System.IO;
using Xunit;

namespace IxleRio.Tests
{
    /// <summary>
    /// PressReaderUtility.exe run as its users run it.
    /// </summary>
    public class UtilityTests
    {
        /// <summary>
        /// Most runs pass this to point the utility at the sample device profiles.
        /// </summary>
        private static readonly string Profiles = "-config:config/profiles.xml";

        [Fact]
        public void HelpPrintsTheUsage()
        {
            string output;
            Assert.Equal(255, Sample.RunUtility(out output, "-???"));
            Assert.Contains("Usage:", output);
            Assert.Contains("-src:<source_directory>", output);
        }

        [Fact]
        public void ArgumentErrorsArePrintedAndLogged()
        {
            string output;
            Assert.Equal(2, Sample.RunUtility(out output, "-bogus"));
            Assert.Contains("Invalid argument: bogus.", output);

            // Naming two output formats is an argument error, even when every other argument is
            // valid.
            Assert.Equal(2, Sample.RunUtility(out output, "-epub", "-mobi", "-src:x", "-device:tablet", "-out:x.epub", Profiles));
            Assert.Contains("Conflicting output formats: ePub and MOBI.", output);

            Assert.Equal(2, Sample.RunUtility(out output, "-device:tablet", "-out:x.epub", Profiles));
            Assert.Contains("Source directory path is not specified.", output);
            // The same message is also appended to the log file in the working folder.
            Assert.Contains("Source directory path is not specified.", File.ReadAllText(Path.Combine(Sample.Folder, "PressReaderUtility.log")));
        }

        [Fact]
        public void DevicesAreListedWithTheirFormats()
        {
            string output;
            Assert.Equal(255, Sample.RunUtility(out output, "-devices", Profiles));
            Assert.Contains("kindle (MOBI, ePub)", output);
            Assert.Contains("tablet (ePub)", output);

            // An unreadable config file exits with 3, not the usage code 255.
            Assert.Equal(3, Sample.RunUtility(out output, "-devices", "-config:config/missing.xml"));
            Assert.Contains("Failed to read publisher settings.", output);
        }

        [Fact]
        public void PublishesInTheProfilesFirstFormat()
        {
            string output, mobi = Path.GetTempFileName(), epub = Path.GetTempFileName();
            // No format flag is given, so the format comes from the profile's first entry: MOBI
            // for kindle.
            Assert.Equal(0, Sample.RunUtility(out output, "-src:sample/export", "-device:kindle", "-out:" + mobi, Profiles));
            Assert.Contains("Generating MOBI output for device profile 'kindle'", output);
            // In a PalmDB file, bytes 60–67 hold type and creator, which read "BOOKMOBI" for MOBI
            // books.
            Assert.Equal("BOOKMOBI", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(mobi), 60, 8));

            Assert.Equal(0, Sample.RunUtility(out output, "-src:sample/export", "-device:tablet", "-out:" + epub, Profiles));
            // ePub is a ZIP archive, so the file starts with the ZIP signature "PK".
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(epub), 0, 2));
        }

        [Fact]
        public void PublishingErrorsGiveTheirExitCodes()
        {
            string output, noLogin = Path.Combine(Path.GetTempPath(), "no-login");
            // An explicit format the profile does not list is rejected as an argument error with
            // code 2.
            Assert.Equal(2, Sample.RunUtility(out output, "-mobi", "-src:sample/export", "-device:tablet", "-out:x.mobi", Profiles));
            Assert.Contains("MOBI format is not supported by tablet.", output);

            // An unknown device passes argument checking but fails during publishing, so the exit
            // code is 1.
            Assert.Equal(1, Sample.RunUtility(out output, "-src:sample/export", "-device:unknown", "-out:x.epub", Profiles));
            Assert.Contains("!!! Publishing FAILED.", output);

            Directory.CreateDirectory(noLogin);
            // Only issue.xml is copied, with its login attribute removed. The run fails on the
            // missing login.
            File.WriteAllText(Path.Combine(noLogin, "issue.xml"),
                File.ReadAllText(Path.Combine(Sample.Export, "issue.xml")).Replace("login=\"ann.reader@example.com\"", ""));
            Assert.Equal(1, Sample.RunUtility(out output, "-src:" + noLogin, "-device:tablet", "-out:x.epub", Profiles));
            Assert.Contains("Client login is not specified.", output);
        }
    }
}
