/*
 * Stand-in for the image web services that WebImageLoader calls. It listens on the address and port
 * given on its command line and answers the three groups, pages and thumbnails (file, page, scale)
 * and articles (regionguid, file, scale, regionKey), with the image that the document server
 * stand-in draws from its source images, or 404 for an image that it does not have.
 * Usage: mono ImageService.exe <address> <port>
 */
using System;
using System.IO;
using System.Net;
using IxleRio.PressDisplay.DocServer;

namespace IxleRio.PressDisplay.ImageService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = Start(args[0], int.Parse(args[1]));
            Console.WriteLine("Image service listening on http://{0}:{1}/", args[0], args[1]);
            while (listener.IsListening)
            {
                Serve(listener.GetContext());
            }
        }

        public static HttpListener Start(string address, int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", address, port));
            listener.Start();
            return listener;
        }

        public static void Serve(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            try
            {
                string group = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
                short scale = short.Parse(query["scale"]);
                string path;
                if (group == "pages" || group == "thumbnails")
                    path = ImageServer.GetImage(query["file"], int.Parse(query["page"]), -1, -1, -1, -1, scale, TimeSpan.Zero);
                else if (group == "articles")
                    path = ImageServer.GetImage(query["regionguid"], scale, TimeSpan.Zero, query["file"], null);
                else
                    throw new FileNotFoundException("Unknown image group " + group);

                byte[] data = File.ReadAllBytes(path);
                context.Response.ContentType = "image/jpeg";
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: {1}", context.Request.Url, ex.Message);
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }
}
