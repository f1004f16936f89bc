using System;

namespace IxleRio.Publishing.Mobile
{
    public class ProgressChangedEventArgs
    {
        internal ProgressChangedEventArgs(ProgressEventType progressEventType)
            : this(progressEventType, 1, 1)
        { }

        internal ProgressChangedEventArgs(ProgressEventType progressEventType, int currentProgress, int maximumProgress)
        {
            ProgressEventType = progressEventType;
            CurrentProgress = Math.Abs(currentProgress);
            MaximumProgress = Math.Abs(maximumProgress);

            if (MaximumProgress == 0)
            {
                MaximumProgress = 1;
            }
        }

        /// <summary>
        /// Gets the progress event type.
        /// </summary>
        /// <value>The type of the progress event.</value>
        public ProgressEventType ProgressEventType { get; protected set; }

        /// <summary>
        /// Gets the current progress.
        /// </summary>
        /// <value>The current progress.</value>
        public int CurrentProgress { get; protected set; }

        /// <summary>
        /// Gets the maximum progress.
        /// </summary>
        /// <value>The maximum progress.</value>
        public int MaximumProgress { get; protected set; }

        /// <summary>
        /// Gets the percentage.
        /// </summary>
        /// <value>The percentage.</value>
        public int Percentage
        {
            get
            {
                return 100 * CurrentProgress / MaximumProgress;
            }
        }
    }
}
