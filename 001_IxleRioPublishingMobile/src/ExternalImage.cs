using System;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// An image's bytes with its size and MIME type.
    /// </summary>
    internal sealed class ExternalImage : ICloneable
    {
        public ExternalImage(byte[] data, int width, int height, string mimeType)
        {
            Data = data;
            Width = width;
            Height = height;
            MimeType = mimeType;
        }

        public byte[] Data { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public string MimeType { get; private set; }

        /// <summary>
        /// The file extension of the MIME type, such as "jpg" for "image/jpeg".
        /// </summary>
        public string Extension
        {
            get { return MimeType == "image/jpeg" ? "jpg" : MimeType.Substring(MimeType.IndexOf('/') + 1); }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
