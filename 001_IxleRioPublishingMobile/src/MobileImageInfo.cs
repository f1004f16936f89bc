/*
 * Holds an image together with the name and relative path it is written under inside the
 * publication; the values are fixed at construction.
 */
namespace IxleRio.Publishing.Mobile
{
    class MobileImageInfo
    {
        public MobileImageInfo(ExternalImage image, string name, string localPath)
        {
            Image = image;
            Name = name;
            LocalPath = localPath;
        }

        public ExternalImage Image { get; protected set; }
        public string Name { get; protected set; }
        public string LocalPath { get; protected set; }
    }
}
