namespace IxleRio.Collections.Generic
{
    /// <summary>
    /// How a collection guards its changes.
    /// </summary>
    public enum CollectionLockModel
    {
        /// <summary>
        /// No lock is taken.
        /// </summary>
        None = 0,

        /// <summary>
        /// Every write is made under the collection's lock.
        /// </summary>
        Write = 1
    }
}
