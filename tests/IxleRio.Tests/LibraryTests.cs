/*
 * Checks the library's building blocks on their own, with no publishing run. It covers the LZ77
 * compressor round trip, RC4 against a fixed cipher vector, and settings and device profile
 * loading with their error cases. The settings files are read through relative `config/` paths, so
 * they resolve against the tests' working folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IxleRio.Publishing.Mobile;
using Xunit;

namespace IxleRio.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void CompressesAndDecompressesWholeAndByRange()
        {
            LZ77Compressor compressor = new LZ77Compressor();
            // The input mixes multibyte UTF-8 characters, control bytes including NUL, and a
            // 40-byte run of one letter. Together these exercise literals, special bytes and long
            // back-references in one round trip.
            byte[] data = Encoding.UTF8.GetBytes("<p>The bridge, the bridge, the bridge \u00a9 \u2022 reopens</p>\0\x01\x02" + new string('x', 40) + " @end");
            Assert.Equal(data, compressor.Decompress(compressor.Compress(data)));

            // each part compressed on its own decompresses on its own, with no reference into the part before it
            byte[] repeated = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("abcdefgh", 64)));
            // The 512-byte input is cut into parts at offsets 0, 100, …, 500. Math.Min makes the
            // last part 512 − 500 = 12 bytes.
            for (int offset = 0; offset < repeated.Length; offset += 100)
            {
                int count = Math.Min(100, repeated.Length - offset);
                using (MemoryStream part = new MemoryStream())
                {
                    compressor.Compress(repeated, offset, count, part);
                    // Each part's output must decompress alone to exactly its slice. A
                    // back-reference reaching before `offset` would fail here.
                    Assert.Equal(repeated.Skip(offset).Take(count).ToArray(), compressor.Decompress(part.ToArray()));
                }
            }
        }

        [Fact]
        public void Rc4EncryptsThePublishedTestVector()
        {
            byte[] cipher = RC4Encryptor.Encrypt(Encoding.ASCII.GetBytes("Key"), Encoding.ASCII.GetBytes("Plaintext"));
            // BitConverter joins hex pairs with dashes, so they are removed before the comparison.
            Assert.Equal("BBF316E8D940AF0AD3", BitConverter.ToString(cipher).Replace("-", ""));
        }

        [Fact]
        public void LoadsAndSerializesSettings()
        {
            IPublisherSettings settings = SettingsManager.LoadFromFile("config/publisher.xml");
            Assert.Equal("http://127.0.0.1:8085/articles", settings.GetImageServiceSettings("articles").Single().Url);
            Assert.Equal(TimeSpan.FromSeconds(30), settings.ImageServerTimeout);
            // The timeout setter must round-trip through the getter.
            settings.ImageServerTimeout = TimeSpan.FromSeconds(45);
            Assert.Equal(TimeSpan.FromSeconds(45), settings.ImageServerTimeout);
            Assert.Equal(600, settings.MaxArticleImageScale);
            string serialized = SettingsManager.Serialize(settings);
            Assert.Contains("OPF settings : ", serialized);
            Assert.Contains("\tauthor : The Sample Courier", serialized);
            // A settings file that does not exist is reported as ApplicationException.
            Assert.Throws<ApplicationException>(() => SettingsManager.LoadFromFile("config/missing.xml"));

            IDeviceProfileCollection profiles = SettingsManager.LoadDeviceProfiles("config/profiles.xml");
            // The lookup is case-insensitive: "KINDLE" finds the profile the other tests call
            // "kindle". Formats come back in their configured order.
            Assert.Equal(new[] { PublicationFormat.MOBI, PublicationFormat.ePub }, profiles.Get("KINDLE").SupportedFormats);
            Assert.Equal(ColorCapability.Color, profiles.Get("tablet").ColorCapability);
            Assert.Throws<ApplicationException>(() => profiles.Get("unknown"));

            string twice = Path.GetTempFileName();
            // The two profile names differ only in case, so the loader treats them as the same
            // name and rejects the file.
            File.WriteAllText(twice, "<deviceProfiles><deviceProfile name='a' supportedFormats='ePub' /><deviceProfile name='A' supportedFormats='MOBI' /></deviceProfiles>");
            ApplicationException error = Assert.Throws<ApplicationException>(() => SettingsManager.LoadDeviceProfiles(twice));
            Assert.Contains("configured twice", error.Message);
        }
    }
}
