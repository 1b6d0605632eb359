using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BrareRio.DB
{
    public unsafe sealed partial class NodCdb
    {
        /// <summary>
        /// Reads an Entity's RecordList into the cache; the reverse of writeCacheToEntity.
        /// A record string that does not split is skipped, and false is returned.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool writeEntityDataToCache(IList<string> recordList)
        {
            bool result = true;
            foreach (string recordString in recordList)
            {
                string recordIdentifier = null;
                string dataString = null;
                int kwh = 0;
                int kwl = 0;
                int recordIdx = 0;
                if (!splitRecordString(recordString, ref recordIdentifier, ref dataString) ||
                    !splitRecordIdentifier(recordIdentifier, &kwh, &kwl, &recordIdx))
                {
                    result = false;
                    continue;
                }
                writeSingleRecordToCache(kwh, kwl, recordIdx, dataString);
            }
            return (result);
        }
    }
}
