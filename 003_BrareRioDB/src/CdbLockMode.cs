namespace BrareRio.DB
{
    /// <summary>
    /// Locking modes for CDB resources.
    /// </summary>
    public enum CdbLockMode
    {
        /// <summary>
        /// The resource is shared locked.
        /// </summary>
        kSharedLocking = 0,

        /// <summary>
        /// The resource is exclusively locked.
        /// </summary>
        kExclusiveLocking = 1,
    }

}
