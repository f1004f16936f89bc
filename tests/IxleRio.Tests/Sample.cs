using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using IxleRio.Publishing.Mobile;

namespace IxleRio.Tests
{
    /// <summary>
    /// The sample export, settings and device profiles that ship with the utility, as copied beside the tests.
    /// </summary>
    internal static class Sample
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Export = Path.Combine(Folder, "sample", "export");

        public static IPublisherSettings LoadSettings()
        {
            IPublisherSettings settings = SettingsManager.LoadFromFile("config/publisher.xml");
            settings.DeviceProfiles = SettingsManager.LoadDeviceProfiles("config/profiles.xml");
            return settings;
        }

        public static byte[] Publish(Publisher publisher, string profile)
        {
            using (MemoryStream output = new MemoryStream())
            {
                publisher.Publish(Export, output, publisher.Settings.DeviceProfiles.Get(profile));
                return output.ToArray();
            }
        }

        /// <summary>
        /// The sample's images are light at their corner; the blank that ImageLoader draws after an error is black.
        /// </summary>
        public static bool IsSampleImage(byte[] jpeg)
        {
            using (Bitmap bitmap = new Bitmap(new MemoryStream(jpeg)))
            {
                return bitmap.GetPixel(1, 1).GetBrightness() > 0.3f;
            }
        }

        /// <summary>
        /// Runs PressReaderUtility.exe under Mono in the tests' folder; returns its exit code and output.
        /// </summary>
        public static int RunUtility(out string output, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "PressReaderUtility.exe \"" + string.Join("\" \"", args) + "\"");
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
