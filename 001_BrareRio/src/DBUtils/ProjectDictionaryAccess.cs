using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Keeps one value per key in the document: in the project information's NOD parameter of
    /// that name (see LabUtils), as Base64 of the value's DataContract XML, so it is saved with
    /// the document. Writing needs the caller's open transaction; reading changes nothing.
    /// </summary>
    public class ProjectDictionaryAccess
    {
        private Document m_doc;

        public ProjectDictionaryAccess(Document doc)
        {
            m_doc = doc;
        }

        public void serializeToDictionary<T>(String key, T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            var memStream = new MemoryStream();
            serializer.WriteObject(memStream, value);

            Parameter para = LabUtils.GetOrCreateNODParameter(m_doc, key);
            bool set = para.Set(Convert.ToBase64String(memStream.ToArray()));
            Debug.rvt_assert(set);
        }

        /// <summary>
        /// Throws when the document holds no value under the key.
        /// </summary>
        public void deserializeFromDictionary<T>(String key, out T value)
        {
            Parameter para = LabUtils.GetNODParameter(m_doc, key);
            if (para == null || para.AsString() == null)
            {
                throw new KeyNotFoundException(String.Format("The document holds no entry {0}.", key));
            }

            var serializer = new DataContractSerializer(typeof(T));
            value = (T)serializer.ReadObject(new MemoryStream(Convert.FromBase64String(para.AsString())));
        }
    }
}
