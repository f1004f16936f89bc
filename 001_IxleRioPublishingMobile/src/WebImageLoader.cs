/*
 * Fetches page, thumbnail and article-region images over HTTP from configured image services,
 * using one service group for each image kind. Each Load override builds a query string.
 * GetResponse picks a random service URL from the group and sends the request with the configured
 * timeout, and ImageUtility decodes the response stream using the server's Content-Type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace IxleRio.Publishing.Mobile
{
    internal class WebImageLoader : ImageLoader
    {
        /// <summary>
        /// One Random per loader is reused for every pick, so successive requests can go to
        /// different services.
        /// </summary>
        private Random _random = new Random();

        public WebImageLoader(IPublisherSettings settings)
            : base(settings)
        { }

        protected override ExternalImage LoadPageInternal(ClientInfo clientInfo, string issue, int pageNumber, short scale, ColorCapability colorCapability)
        {
            // Page and thumbnail requests send the same query and differ only in the service
            // group.
            string query = string.Format("file={0}&page={1}&scale={2}", issue, pageNumber, scale);
            using (WebResponse response = GetResponse("pages", query))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    return ImageUtility.LoadFromStream(stream, response.ContentType);
                }
            }
        }

        protected override ExternalImage LoadThumbnailInternal(ClientInfo clientInfo, string issue, int pageNumber, short scale, ColorCapability colorCapability)
        {
            string query = string.Format("file={0}&page={1}&scale={2}", issue, pageNumber, scale);
            using (WebResponse response = GetResponse("thumbnails", query))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    return ImageUtility.LoadFromStream(stream, response.ContentType);
                }
            }
        }

        protected override ExternalImage LoadArticleImageInternal(ClientInfo clientInfo, string issue, Guid regionGuid, short scale, long? regionId, ColorCapability colorCapability)
        {
            string query = string.Format("regionguid={0}&file={1}&scale={2}", regionGuid.ToString(), issue, scale);
            // The region id goes through EncryptRegionId before being sent as regionKey. Without
            // an id, the region is identified by its Guid alone.
            if (regionId != null)
            {
                query += "&regionKey=" + PressDisplay.ContentDelivery.Common.RegionDownloadParameters.EncryptRegionId((long)regionId, true);
            }
            using (WebResponse response = GetResponse("articles", query))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    return ImageUtility.LoadFromStream(stream, response.ContentType);
                }
            }
        }

        /// <summary>
        /// Setting Query replaces any query already in the configured URL. Failures are logged with
        /// the full URL and rethrown unchanged, and the caller owns and disposes the returned
        /// response.
        /// </summary>
        private WebResponse GetResponse(string groupName, string query)
        {
            IImageServiceSettings imageServiceSettings = GetImageServiceSettings(groupName);
            UriBuilder uriBuilder = new UriBuilder(imageServiceSettings.Url);
            uriBuilder.Query = query;
            WebResponse response;
            try
            {
                Log.DebugFormat("Loading '{0}' image from '{1}'", groupName, uriBuilder);
                WebRequest request = WebRequest.Create(uriBuilder.Uri);
                request.Timeout = (int)PublisherSettings.ImageServerTimeout.TotalMilliseconds;
                response = request.GetResponse();
            }
            catch (Exception e)
            {
                Log.Error("Failed to load image from " + uriBuilder.Uri.AbsoluteUri, e);
                throw;
            }
            return response;
        }

        /// <summary>
        /// A missing or empty group throws. Otherwise each entry is equally likely; with three
        /// services, Next returns an index from 0 to 2.
        /// </summary>
        private IImageServiceSettings GetImageServiceSettings(string groupName)
        {
            IList<IImageServiceSettings> imageServiceSettingsCollection = PublisherSettings.GetImageServiceSettings(groupName);
            if (imageServiceSettingsCollection == null || imageServiceSettingsCollection.Count == 0)
            {
                throw new ApplicationException(string.Format("Configuration error: no image services found in group '{0}'.", groupName));
            }
            return imageServiceSettingsCollection[_random.Next(imageServiceSettingsCollection.Count)];
        }
    }
}
