/*
 * Base for image loaders: the public Load* methods call the abstract *Internal methods of a
 * derived class and never let an exception escape. Any failure is logged with its context and
 * replaced by a stub image of a caller-given size, so one bad image does not stop a publication.
 * Derived classes get the publisher settings and a logger through protected properties set in the
 * constructor.
 */
using System;
using System.Drawing.Imaging;
using log4net;

namespace IxleRio.Publishing.Mobile
{
    internal abstract class ImageLoader
    {
        /// <summary>
        /// defaultWidth and defaultHeight are used only for the stub created on failure; a
        /// successful load returns the image as loaded.
        /// </summary>
        public ExternalImage LoadPage(ClientInfo clientInfo, String issue, Int32 pageNumber, Int16 scale, Int32 defaultWidth, Int32 defaultHeight, ColorCapability colorCapability)
        {
            try
            {
                return this.LoadPageInternal(clientInfo, issue, pageNumber, scale, colorCapability);
            }
            catch (Exception ex)
            {
                this.Log.Error(String.Format("Failed to load page {0} with scale {1} in issue {2}", pageNumber, scale, issue), ex);

                return ImageUtility.CreateImageStub(scale, defaultWidth, defaultHeight);
            }
        }

        public ExternalImage LoadThumbnail(ClientInfo clientInfo, String issue, Int32 pageNumber, Int16 scale, Int32 defaultWidth, Int32 defaultHeight, ColorCapability colorCapability)
        {
            try
            {
                return this.LoadThumbnailInternal(clientInfo, issue, pageNumber, scale, colorCapability);
            }
            catch (Exception ex)
            {
                this.Log.Error(String.Format("Failed to load thumbnail for page {0} with scale {1} in issue {2}", pageNumber, scale, issue), ex);

                return ImageUtility.CreateImageStub(scale, defaultWidth, defaultHeight);
            }
        }

        /// <summary>
        /// A regionId of zero or less is passed on as null. For example, 0 becomes null and 42
        /// stays 42. Width and height size the stub if loading fails.
        /// </summary>
        public ExternalImage LoadArticleImage(ClientInfo clientInfo, String issue, Guid regionGuid, Int16 scale, Int64 regionId, Int32 width, Int32 height, ColorCapability colorCapability)
        {
            try
            {
                return this.LoadArticleImageInternal(clientInfo, issue, regionGuid, scale, regionId > 0 ? regionId : (Int64?)null, colorCapability);
            }
            catch (Exception ex)
            {
                // Catching every Exception means errors such as timeouts and bad files all end in
                // a stub, with the full exception kept in the log.
                this.Log.Error(String.Format("Failed to load article image {0} (id: {1}) with scale {2} in issue {3}", regionGuid.ToString(), regionId, scale, issue), ex);

                return ImageUtility.CreateImageStub(scale, width, height);
            }
        }

        protected abstract ExternalImage LoadPageInternal(ClientInfo clientInfo, String issue, Int32 pageNumber, Int16 scale, ColorCapability colorCapability);
        protected abstract ExternalImage LoadThumbnailInternal(ClientInfo clientInfo, String issue, Int32 pageNumber, Int16 scale, ColorCapability colorCapability);
        protected abstract ExternalImage LoadArticleImageInternal(ClientInfo clientInfo, String issue, Guid regionGuid, Int16 scale, Int64? regionId, ColorCapability colorCapability);

        protected IPublisherSettings PublisherSettings { get; private set; }
        protected ILog Log { get; private set; }

        protected ImageLoader(IPublisherSettings settings)
        {
            // The logger is named after the base type, so every derived loader logs under the
            // ImageLoader category.
            this.Log = LogManager.GetLogger(typeof(ImageLoader));
            this.PublisherSettings = settings;
        }
    }
}
