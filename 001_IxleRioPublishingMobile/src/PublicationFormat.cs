using System;
namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Progress event types.
    /// </summary>
    public enum ProgressEventType
    {
        DataLoadStarted = 1,
        LoadingData = 2,
        DataLoadFinished = 3,
        OutputStarted = 4,
        CreatingOutput = 5,
        OutputFinished = 6
    }
    
    /// <summary>
    /// Supported publication formats.
    /// </summary>
    public enum PublicationFormat
    {
        /// <summary>
        /// Undefined publication format.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// ePub.
        /// </summary>
        ePub = 1,

        /// <summary>
        /// MOBI (Amazon's MOBI).
        /// </summary>
        MOBI = 2
    }
}
