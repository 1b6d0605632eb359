/*
 * Keeps binary records under integer key pairs in an in-memory cache and saves them as a string
 * list in an extensible-storage entity on the project information element of the open Revit
 * document whose full path matches the path given to the constructor. open reads the entity's
 * RecordList and passes it to writeEntityDataToCache to fill the cache. write, del and
 * getKeysForKwh work on the cache alone, and only flush writes the cache back to the entity. Each
 * saved string has the form "kwh-kwl-index//Base64 data". The return codes used here are 0 for
 * success, 3 for a missing key and 5 for a failure.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace BrareRio.DB
{
    /// <summary>
    /// A persistent CDB implementation for NOD data.
    /// </summary>
    public unsafe sealed partial class NodCdb : ICdb
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="revitDocumentPath">The path to the revit document associated with 
        /// this NOD CDB instance.</param>
        public NodCdb(string revitDocumentPath)
        {
            m_revitDocumentPath = revitDocumentPath;
            // Cache levels are kwh, then kwl, then record index, mapping to the Base64 text of one
            // record.
            m_cachedNOD = new Dictionary<int, Dictionary<int, Dictionary<int, string>>>();
        }

        #region ICdb interface implementation
        public sealed override int open(string d, CdbLockMode s)
        {
            // A second open returns success without reading the entity again, so unflushed cache
            // contents survive it.
            if (m_isOpen == true)
            {
                return 0;
            }
            // Reopening discards unflushed cache contents; append numbering follows the records read.
            m_recordIdx = 0U;
            m_cachedNOD.Clear();
            try
            {
                // getEntityElement throws when no open document matches the path; the outer catch
                // turns that into 5 and leaves the store closed.
                Autodesk.Revit.DB.ExtensibleStorage.Schema schema = SchemaProvider.instance().
                    getSchema(SchemaProvider.Schema.NOD);
                Autodesk.Revit.DB.ExtensibleStorage.Entity entity = this.getEntityElement().
                    GetEntity(schema);
                // With no stored entity the cache stays empty and open still succeeds.
                if (entity.IsValid())
                {
                    try
                    {
                        IList<string> recordList = entity.Get<IList<string>>("RecordList");
                        writeEntityDataToCache(recordList);
                    }
                    catch (Exception ex)
                    {
                        Debug.rvt_assert(false);
                        Application.instance().logError("Failed to read NOD entity.",
                            ex);
                        // A read failure returns before m_isOpen is set, so the store stays
                        // closed.
                        return 5;
                    }
                }
                m_isOpen = true;
                return 0;
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.instance().logError("Failed to open NOD.",
                    ex);
                return 5;
            }
        }

        /// <summary>
        /// The bool is marshalled as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override bool isOpen()
        {
            return m_isOpen;
        }

        public sealed override int close()
        {
            // Only the flag is cleared; the cache is neither written nor emptied, so call flush
            // first to persist changes.
            m_isOpen = false;
            return 0;
        }

        public sealed override void flush()
        {
            // The success flag from writeCacheToEntity is dropped; a failed write is only logged.
            writeCacheToEntity();
        }

        public sealed override void remove()
        {
            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Schema schema = SchemaProvider.instance().
                    getSchema(SchemaProvider.Schema.NOD);
                // Only the stored entity is deleted; the cache and open state remain, so a later
                // flush with records in the cache stores them again.
                this.getEntityElement().DeleteEntity(schema);
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.instance().logError("NodCdb: Failed to remove NOD.",
                    ex);
            }
        }

        public sealed override int getKeysForKwh(int kwh, HashSet<int> kwls)
        {
            if (kwh <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // The set is cleared first, so it is empty when 3 is returned.
            kwls.Clear();
            if (!m_cachedNOD.ContainsKey(kwh))
            {
                return 3;
            }
            foreach (int kwl in m_cachedNOD[kwh].Keys)
            {
                kwls.Add(kwl);
            }
            return 0;
        }

        /// <summary>
        /// Locking is a no-op that always reports success; the lock mode is ignored.
        /// </summary>
        public sealed override int @lock(int d, int s)
        {
            return 0;
        }

        public sealed override int unlock(int d, int s)
        {
            return 0;
        }

        public sealed override int write(int kwh, int kwl, void* arg,
            uint len, CdbReadWriteMode mode)
        {
            // Needs a non-null buffer, a positive length and at least one positive key, otherwise
            // ArgumentException; unlike del and getKeysForKwh, a zero kwh is accepted here when
            // kwl is positive.
            if (arg != null && len > 0 && (kwh > 0 || kwl > 0))
            {
                // Overwrite uses index 0; append uses one past the highest index stored under the
                // same key pair, or 1 when none. Example: overwrite on (1,1) uses 0, then append on
                // (1,1) uses 1 and append on (2,5) uses 1.
                if (mode == CdbReadWriteMode.kOverwriteRecord)
                {
                    m_recordIdx = 0U;
                }
                else if (mode == CdbReadWriteMode.kAppendRecord)
                {
                    m_recordIdx = 0U;
                    if (m_cachedNOD.ContainsKey(kwh) && m_cachedNOD[kwh].ContainsKey(kwl))
                    {
                        foreach (int idx in m_cachedNOD[kwh][kwl].Keys)
                        {
                            m_recordIdx = Math.Max(m_recordIdx, (uint)idx);
                        }
                    }
                    m_recordIdx++;
                }
                try
                {
                    // The bytes are copied out of unmanaged memory and Base64-encoded so each
                    // record can be kept as text in the entity's string list.
                    byte[] buffer = new byte[len];
                    IntPtr ptr = new IntPtr(arg);
                    Marshal.Copy(ptr, buffer, 0, (int)len);
                    string base64String = Convert.ToBase64String(buffer);
                    // An overwrite replaces every record stored under the key pair.
                    if (mode == CdbReadWriteMode.kOverwriteRecord && m_cachedNOD.ContainsKey(kwh))
                    {
                        // The removal happens after encoding, so a failed copy leaves the old
                        // records in place.
                        m_cachedNOD[kwh].Remove(kwl);
                    }
                    // With the index from above, an overwrite leaves one record at index 0, while
                    // an append adds one more record beside the existing ones.
                    writeSingleRecordToCache(kwh, kwl, (int)m_recordIdx, base64String);
                    return 0;
                }
                catch (Exception ex)
                {
                    Application.instance().logError(
                        "NodCdb::write: An exception occurred:" +
                        System.Environment.NewLine + ex.Message);
                    // The exception is logged as message text only, and the caller gets 5.
                    return 5;
                }
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public sealed override int del(int kwh, int kwl)
        {
            if (kwh <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (!m_cachedNOD.ContainsKey(kwh))
            {
                // Both a missing kwh and a missing kwl give 3 without touching the cache.
                return 3;
            }
            Dictionary<int, Dictionary<int, string>> kd = m_cachedNOD[kwh];
            if (!kd.ContainsKey(kwl))
            {
                return 3;
            }
            // Removing the last kwl leaves an empty kwh entry, so getKeysForKwh then returns 0
            // with an empty set instead of 3.
            kd.Remove(kwl);
            return 0;
        }

        public sealed override int del(int kwh)
        {
            if (kwh <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (!m_cachedNOD.ContainsKey(kwh))
            {
                return 3;
            }
            // Drops every kwl and record under kwh in one step.
            m_cachedNOD.Remove(kwh);
            return 0;
        }
        #endregion


        #region Static helpers
        /// <summary>
        /// Splits an Entity's record string (as found in the Entity's RecordList) into the 
        /// record identifier (KWLs) and associated data.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static bool splitRecordString(string entityString,
            ref string recordIdString, ref string dataString)
        {
            string separator = "//";
            int separatorIndex = entityString.IndexOf(separator);
            // A missing separator (-1) or one too close to the start is rejected. The shortest
            // identifier, such as "1-1-0", has 5 characters, so in "1-1-0//QUJD" the separator is
            // at 5.
            if (separatorIndex <= 4)
            {
                Debug.rvt_assert(false);
                return false;
            }
            recordIdString = entityString.Substring(0, separatorIndex);
            // The split is at the first "//". The identifier holds only digits and hyphens, so
            // slashes from the Base64 alphabet in the data cannot be mistaken for the separator.
            dataString = entityString.Substring(separatorIndex + separator.Length);
            return true;
        }

        /// <summary>
        /// Creates an entity's record string by combining the record identifier and 
        /// associated data.
        /// </summary>
        private static string createRecordString(string recordIdentifier, string dataString)
        {
            string recordString = recordIdentifier + "//" + dataString;
            return recordString;
        }

        /// <summary>
        /// Splits a record identifier into the kwls and record index.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static bool splitRecordIdentifier(string recordIdentifier, int* kwh,
            int* kwl, int* recordIdx)
        {
            // Example: "3-7-2" gives kwh 3, kwl 7 and index 2. A negative number adds a hyphen and
            // fails the count check, and a part that is not a number makes Int32.Parse throw.
            string[] split = recordIdentifier.Split('-');
            if (split.Length != 3)
            {
                Debug.rvt_assert(false);
                return false;
            }
            *kwh = Int32.Parse(split[0]);
            *kwl = Int32.Parse(split[1]);
            *recordIdx = Int32.Parse(split[2]);
            return true;
        }

        /// <summary>
        /// Creates a record identifier for record (as stored in an Entity) from 
        /// the kwls and a record index.
        /// </summary>
        private static string createRecordIdentifier(int kwh, int kwl, int recordIdx)
        {
            // Builds the reverse of splitRecordIdentifier; for example (3, 7, 2) gives "3-7-2".
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            string hyphen = "-";

            stringBuilder.Append(kwh.ToString());
            stringBuilder.Append(hyphen);
            stringBuilder.Append(kwl.ToString());
            stringBuilder.Append(hyphen);
            stringBuilder.Append(recordIdx.ToString());
            return stringBuilder.ToString();
        }
        #endregion
        

        private Autodesk.Revit.DB.Element getEntityElement()
        {
            Autodesk.Revit.DB.Document rvtDocument = null;
            try
            {
                // The document is looked up on every call, so the store follows the document only
                // while it stays open in the session.
                foreach (Autodesk.Revit.DB.Document doc in
                    Application.instance().RevitUIApplication.Application.Documents)
                {
                    // Documents that have never been saved have no path and cannot match.
                    if (String.IsNullOrEmpty(doc.PathName))
                    {
                        continue;
                    }
                    // Both paths are normalised to full paths, so relative and absolute forms of
                    // the same file compare equal; the first match wins.
                    if (System.IO.Path.GetFullPath(doc.PathName) ==
                        System.IO.Path.GetFullPath(this.m_revitDocumentPath))
                    {
                        rvtDocument = doc;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.instance().logError(
                    "NOD Cdb: Exception while retrieving associated document.",
                    ex);
                // Any lookup exception is logged here and then reported by the generic exception
                // below, so callers see one failure type.
                rvtDocument = null;
            }
            if (rvtDocument == null)
            {
                Debug.rvt_assert(false);
                throw new Exception(
                    "NOD Cdb: Failed to retrieve associated document.");
            }
            // Records are attached to the project information element, which gives the store one
            // fixed host element per document.
            return rvtDocument.ProjectInformation;
        }



        private void writeSingleRecordToCache(int kwh, int kwl, int recordIdx, string data)
        {
            // Missing levels are created on demand, and an existing record at the same index is
            // replaced.
            if (!m_cachedNOD.ContainsKey(kwh))
            {
                m_cachedNOD[kwh] = new Dictionary<int, Dictionary<int, string>>();
            }
            Dictionary<int, Dictionary<int, string>> kd = m_cachedNOD[kwh];

            if (!kd.ContainsKey(kwl))
            {
                kd[kwl] = new Dictionary<int, string>();
            }
            kd[kwl][recordIdx] = data;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool writeCacheToEntity()
        {
            try
            {
                // All records in the cache are rewritten on each flush, in the order the
                // dictionaries enumerate them.
                List<string> recordStringList = new List<string>();
                foreach (KeyValuePair<int, Dictionary<int,
                    Dictionary<int, string>>> kwhDic in m_cachedNOD)
                {
                    int kwh = kwhDic.Key;
                    foreach (KeyValuePair<int, Dictionary<int, string>> kwlDic
                        in kwhDic.Value)
                    {
                        int kwl = kwlDic.Key;
                        foreach (KeyValuePair<int, string> recordDic in kwlDic.Value)
                        {
                            int recordIdx = recordDic.Key;
                            string recordData = recordDic.Value;
                            string recordIdentifier = createRecordIdentifier(kwh, kwl,
                                recordIdx);
                            string recordString = createRecordString(recordIdentifier,
                                recordData);
                            recordStringList.Add(recordString);
                        }
                    }
                }
                // With an empty cache the stored entity is deleted, so records deleted in memory
                // do not come back on the next open.
                if (recordStringList.Count > 0)
                {
                    // A fresh entity is set, replacing any stored RecordList as a whole rather
                    // than merging with it.
                    Autodesk.Revit.DB.ExtensibleStorage.Entity e = new
                        Autodesk.Revit.DB.ExtensibleStorage.Entity(
                        SchemaProvider.instance().getSchema(SchemaProvider.Schema.NOD));
                    e.Set<IList<string>>("RecordList", recordStringList);
                    this.getEntityElement().SetEntity(e);
                }
                else
                {
                    // With an empty cache the stored entity is deleted, so records deleted in
                    // memory do not come back on the next open.
                    this.getEntityElement().DeleteEntity(
                        SchemaProvider.instance().getSchema(SchemaProvider.Schema.NOD));
                }
                return (true);
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.instance().logError(
                    "Failed to write NOD data to entity.",
                    ex);
                // Failure is logged and reported as false; the cache is left unchanged, so a later
                // flush can try again.
                return (false);
            }

        }

        /// <summary>
        /// Kept as given and only resolved to a full path when compared with document paths.
        /// </summary>
        readonly string m_revitDocumentPath;

        Dictionary<int, Dictionary<int, Dictionary<int, string>>> m_cachedNOD;

        /// <summary>
        /// Record index chosen by the latest write, set to 0 by open and recalculated by write for
        /// each overwrite or append.
        /// </summary>
        uint m_recordIdx;

        /// <summary>
        /// Set only by a successful open and cleared by close; no other method in this class reads
        /// it except isOpen.
        /// </summary>
        bool m_isOpen;
    
    }
}
