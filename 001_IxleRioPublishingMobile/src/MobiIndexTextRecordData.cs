/*
 * Groups eight public integer fields that callers set and read directly, with no checks; each
 * field starts at -1 until assigned.
 */
namespace IxleRio.Publishing.Mobile
{
    internal class MobiIndexTextRecordData
    {
        public int ContinuingNode = -1;
        public int ContinuingNodeParent = -1;
        public int OpeningNode = -1;
        public int OpeningNodeParent = -1;
        public int CurrentSectionNodeCount = -1;
        public int NextSectionNumber = -1;
        public int NextSectionOpeningNode = -1;
        public int NextSectionNodeCount = -1;
    }
}
