using System;
using Autodesk.Revit.DB;

namespace BrareRio
{
    /// <summary>
    /// One of the project's own shared parameters in a document. Its keys and names are those of
    /// 007's ParameterProvider; the GUID of a key is derived from its name.
    /// </summary>
    public class SharedParameter
    {
        public enum Parameter
        {
            PrimaryGroup = ParameterProvider.Parameter.PrimaryGroup,
            LoadDistributionArea = ParameterProvider.Parameter.LoadDistributionArea,
            UseExcentricity = ParameterProvider.Parameter.UseExcentricity,
            EffectiveWidth = ParameterProvider.Parameter.EffectiveWidth,
            ElementName = ParameterProvider.Parameter.ElementName,
            Level = ParameterProvider.Parameter.Level
        }

        private Document m_doc;
        private Parameter m_param;

        public SharedParameter(Document doc, Parameter param)
        {
            m_doc = doc;
            m_param = param;
        }

        /// <summary>
        /// True when the document binds a shared parameter of this key's GUID.
        /// </summary>
        public bool exists()
        {
            Guid guid = getParameterGUID(m_param);
            DefinitionBindingMapIterator it = m_doc.ParameterBindings.ForwardIterator();
            while (it.MoveNext())
            {
                ExternalDefinition definition = it.Key as ExternalDefinition;
                if (definition != null && definition.GUID == guid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The MD5 name-based GUID of the key's parameter name, so that a shared parameter file
        /// and this lookup agree without a table.
        /// </summary>
        public static Guid getParameterGUID(Parameter param)
        {
            String name = ParameterProvider.instance().getParameterName((ParameterProvider.Parameter)param);
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(name)));
            }
        }
    }
}
