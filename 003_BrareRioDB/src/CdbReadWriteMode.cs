namespace BrareRio.DB
{
    /// <summary>
    /// Write modes for CDB records.
    /// </summary>
    public enum CdbReadWriteMode
    {
        /// <summary>
        /// The record replaces all records stored under its keys.
        /// </summary>
        kOverwriteRecord = 0,

        /// <summary>
        /// The record is added after the last one stored under its keys.
        /// </summary>
        kAppendRecord = 1,
    }

}
