using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Utility class which provides a simple documents management scheme with respect to Revit
    /// project documents. If you load/reload or edit family members using the Revit API you will
    /// receive new documents for the respective family elements. However, the corresponding document 
    /// instances need careful resource management. This class offers a simple management scheme which
    /// queues documents created within some context and closes them for example after all created
    /// documents have been processed.
    /// </summary>
    public class FamilyDocumentManager
    {
        /// <summary>
        /// Both sets are static, so every manager instance and caller shares them. A document added
        /// twice is held only once.
        /// </summary>
        private static HashSet<Document> m_queuedDocs = new HashSet<Document>();
        private static HashSet<Document> m_openedDocs = new HashSet<Document>();

        private class FamilyReloadHandler : IFamilyLoadOptions
        {
            private FamilyLoadOptions m_options;

            public FamilyReloadHandler(FamilyLoadOptions options)
            {
                m_options = options;
            }

            /// <summary>
            /// Overwrites an already loaded family only when the Reload flag is set.
            /// </summary>
            public bool OnFamilyFound(bool familyInUse, ref bool overwriteParameterValues)
            {
                if ((m_options & FamilyLoadOptions.Reload) == FamilyLoadOptions.Reload)
                    return true;
                return false;
            }

            /// <summary>
            /// Shared families are never overwritten by this handler.
            /// </summary>
            public bool OnSharedFamilyFound(Family sharedFamily, bool familyInUse, ref FamilySource source, ref bool overwriteParameterValues)
            {
                return false;
            }
        }
        

        /// <summary>
        /// Queue given document in document queue
        /// </summary>
        /// <param name="doc">the document</param>
        public static void queueForLoad(Document doc)
        {
            m_queuedDocs.Add(doc);
        }

        /// <summary>
        /// Queue given document in document queue
        /// </summary>
        /// <param name="doc">the document</param>
        public static void queueForClose(Document doc)
        {
            m_openedDocs.Add(doc);
        }

        /// <summary>
        /// Close all family documents which have been cached
        /// </summary>
        public static void closeQueuedDocuments()
        {
            // Closes without saving, so edits must already have been loaded into the project. The
            // set is cleared afterwards, so a second call does nothing.
            foreach(Document doc in m_openedDocs)
            {   doc.Close(false);   }
            m_openedDocs.Clear();
        }

        /// <summary>
        /// Reload all cached family documents into project document
        /// </summary>
        public static void loadQueuedDocuments(Document projectDocument)
        {
            FamilyDocumentManager manager = new FamilyDocumentManager();
            // Each queued family is loaded with the Reload flag, replacing any version already in
            // the project.
            foreach(Document doc in m_queuedDocs)
            {   manager.loadFamily(projectDocument, doc);   }
            m_queuedDocs.Clear();
        }

        #region Construction

        public FamilyDocumentManager()
        {}

        #endregion

        #region Public functions
        
        /// <summary>
        /// Load or reload family document into project document
        /// </summary>
        /// <param name="projectDocument">the project document</param>
        /// <param name="familyDocument">the family document</param>
        /// <returns>the loaded family on success, null otherwise</returns>
        public Family loadFamily(Document projectDocument, Document familyDocument)
        {
            // Any failure of the load is swallowed and reported only as null.
            FamilyReloadHandler familyReloadHandler = new FamilyReloadHandler(FamilyLoadOptions.Reload);
            try
            {
                Family fam = familyDocument.LoadFamily(projectDocument, familyReloadHandler);
                return fam;
            }
            catch
            {   return null;    }
        }

        /// <summary>
        /// Edit family in project document
        /// </summary>
        /// <param name="projectDocument">the project document</param>
        /// <param name="family">the family</param>
        /// <returns>the respective family document on success, null otherwise</returns>
        public Document editFamily(Document projectDocument, Family family)
        {
            if(projectDocument == null || family == null)
                throw new ArgumentNullException();
            // In-place and non-editable families cannot be opened as family documents, so null is
            // returned without trying.
            if(family.IsInPlace || !family.IsEditable)
                return null;
            try
            {
                Document famDoc = projectDocument.EditFamily(family);
                // Every opened family document is queued for closing. The caller must call
                // closeQueuedDocuments once the work is done.
                if(famDoc != null)
                    queueForClose(famDoc);
                return famDoc;
            }
            catch
            {   return null;    }
        }
        #endregion

        /// <summary>
        /// Values are distinct bits so options can be combined. Only Reload is checked in this
        /// file.
        /// </summary>
        [Flags]
        public enum FamilyLoadOptions
        {   Reload                  = 1,
            InitialLoad             = 2,
            QueryOnReload           = 4,
            QueryOnInitialReload    = 8
        }
    }
}
