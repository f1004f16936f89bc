namespace IxleRio.Publishing.Mobile
{
    internal enum MobiIndexEntryType
    {
        Periodical = 0,
        Section = 1,
        Article = 2
    }
}
