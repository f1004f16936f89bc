/*
 * Checks that publishing with LoadImagesFromWeb fetches page, thumbnail and article images from a
 * running image service. The service is the in-process image service program, started on a free
 * loopback port and served from a background thread. The three image service groups are pointed at
 * it, and the tablet ePub is published. Each checked image must be a sample image, not the black
 * blank drawn after a load error. The listener is closed in finally so that the server thread
 * ends.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxleRio.Publishing.Mobile;
using Xunit;
using ImageService = IxleRio.PressDisplay.ImageService.Program;

namespace IxleRio.Tests
{
    public class WebImageTests
    {
        [Fact]
        public void LoadsTheImagesFromTheImageServices()
        {
            // Binding to port 0 lets the OS pick a free port. The probe is stopped so the image
            // service can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            HttpListener listener = ImageService.Start("127.0.0.1", port);
            Thread server = new Thread(() =>
            {
                try
                {
                    // GetContext blocks until a request arrives. Closing the listener makes it
                    // throw HttpListenerException, which ends the loop quietly.
                    while (listener.IsListening)
                        ImageService.Serve(listener.GetContext());
                }
                catch (HttpListenerException)
                {
                }
            });
            server.Start();
            try
            {
                IPublisherSettings settings = Sample.LoadSettings();
                settings.LoadImagesFromWeb = true;
                foreach (string group in new[] { "pages", "thumbnails", "articles" })
                    settings.GetImageServiceSettings(group)[0].Url = string.Format("http://127.0.0.1:{0}/{1}", port, group);

                var entries = EpubPublishingTests.ReadEntries(Sample.Publish(new EpubPublisher(settings), "tablet"));
                Assert.True(Sample.IsSampleImage(entries["OEBPS/p01/page_1.jpg"]));
                Assert.True(Sample.IsSampleImage(entries["OEBPS/p01/thumb_1.jpg"]));
                Assert.True(Sample.IsSampleImage(entries["OEBPS/p01/art_1_2_1.jpg"]));
            }
            finally
            {
                // Close must come before Join, since only closing the listener unblocks the server
                // thread.
                listener.Close();
                server.Join();
            }
        }
    }
}
