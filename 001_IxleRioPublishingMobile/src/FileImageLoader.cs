/*
 * Loads page, thumbnail and article images by asking the image server for a file path and reading
 * the image from that file. Page and thumbnail loading follow the same steps and differ only in
 * the scale passed and the log text. Exceptions are not caught here; the base ImageLoader turns
 * them into stub images.
 */
using System;
using System.IO;
using IxleRio.PressDisplay.DocServer;

namespace IxleRio.Publishing.Mobile
{
    internal class FileImageLoader : ImageLoader
    {
        public FileImageLoader(IPublisherSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// The path is computed by ImageServer.GetImage with the configured timeout. The file
        /// stream is disposed once the image has been decoded.
        /// </summary>
        protected override ExternalImage LoadPageInternal(ClientInfo clientInfo, String issue, Int32 pageNumber, Int16 scale, ColorCapability colorCapability)
        {
            var filePath = ImageServer.GetImage(issue, pageNumber, -1, -1, -1, -1, scale, this.PublisherSettings.ImageServerTimeout);

            this.Log.DebugFormat("Loading page image for {0}, page {1} at scale {2} from path '{3}'", issue, pageNumber, scale, filePath);

            using (var source = this.GetFileStream(filePath))
            {
                return ImageUtility.LoadFromStream(source);
            }
        }

        protected override ExternalImage LoadThumbnailInternal(ClientInfo clientInfo, String issue, Int32 pageNumber, Int16 scale, ColorCapability colorCapability)
        {
            var filePath = ImageServer.GetImage(issue, pageNumber, -1, -1, -1, -1, scale, this.PublisherSettings.ImageServerTimeout);

            this.Log.DebugFormat("Loading page thumbnail image for {0}, page {1} at scale {2} from path '{3}'", issue, pageNumber, scale, filePath);

            using (var source = this.GetFileStream(filePath))
            {
                return ImageUtility.LoadFromStream(source);
            }
        }

        /// <summary>
        /// Article images are looked up by region GUID as a string, with the issue and an optional
        /// region id. The debug log prints "&lt;null&gt;" when no region id was given.
        /// </summary>
        protected override ExternalImage LoadArticleImageInternal(ClientInfo clientInfo, String issue, Guid regionGuid, Int16 scale, Int64? regionId, ColorCapability colorCapability)
        {
            var filePath = ImageServer.GetImage(regionGuid.ToString(), scale, this.PublisherSettings.ImageServerTimeout, issue, regionId);

            this.Log.DebugFormat("Loading article image for {0}, region {1}, id {2} at scale {3} from path '{4}'", issue, regionGuid.ToString(), regionId.HasValue ? regionId.Value.ToString() : "<null>", scale, filePath);

            using (var source = this.GetFileStream(filePath))
            {
                return ImageUtility.LoadFromStream(source);
            }
        }

        /// <summary>
        /// Read-only open that still allows other readers (FileShare.Read), so several loads can
        /// read the same cached file at the same time. A missing file throws FileNotFoundException.
        /// </summary>
        private FileStream GetFileStream(String filePath)
        {
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
