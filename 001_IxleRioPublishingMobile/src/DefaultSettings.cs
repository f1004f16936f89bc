/*
 * Fallback values that the settings readers use when a value is absent; the timeout is kept as
 * text, "00:02:00", and turned into a TimeSpan where it is read.
 */
namespace IxleRio.Publishing.Mobile
{
    class DefaultSettings
    {
        public const int PageThumbnailWidth = 110;
        public const int MaxArticleAbstractWords = 30;
        public const int TocSectionNameMaxLength = 30;
        public const int MaxTocRowsOnPage = 8;
        public const short MaxArticleImageScale = 600;
        public const string ImageServerTimeout = "00:02:00";
    }
}
