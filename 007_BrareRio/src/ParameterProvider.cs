using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BrareRio
{
    /// <summary>
    /// Maps the stable parameter keys to the names stored in projects; the obsolete list holds
    /// older names that code may still find in existing files.
    /// </summary>
    public sealed class ParameterProvider
    {
        private Dictionary<Parameter, string> m_map = new Dictionary<Parameter, string>();
        private List<string> m_obsoletes = new List<string>();

        private static ParameterProvider s_instance = null;

        // we dont need this provider to be multithreadsafe as far as 
        // i c at this pt of time. in all revit instances the provider will be called by the
        // main thread only. for this case static initialisation in singleton is absolutely sufficient.
        public static ParameterProvider instance()
        {
            // Lazy creation is not thread-safe; it relies on being called from the main thread
            // only.
            if (s_instance == null)
            {
                s_instance = new ParameterProvider();
            }
            return s_instance;
        }

        /// <summary>
        /// Throws KeyNotFoundException for any enum value without an entry in the constructor.
        /// </summary>
        public String getParameterName(Parameter param) { return m_map[param]; }

        public IList<string> getObsoleteParameterNames()
        {
            return m_obsoletes;
        }

        private ParameterProvider()
        {
            m_map[Parameter.PrimaryGroup] = "BrareRio_Group";
            m_map[Parameter.LoadDistributionArea] = "BrareRio_LoadDistributionArea";
            m_map[Parameter.UseExcentricity] = "BrareRio_UseExcentricity";
            m_map[Parameter.EffectiveWidth] = "BrareRio_EffectiveWidth";
            m_map[Parameter.ElementName] = "BrareRio_Name";
            m_map[Parameter.Level] = "BrareRio_Level";

            m_obsoletes.Add("ELBENOR_PrimaryGroup");
            m_obsoletes.Add("ELBENOR_LoadDistributionArea");
            m_obsoletes.Add("ELBENOR_Level");
        }

        public enum Parameter
        {
            PrimaryGroup,
            LoadDistributionArea,
            UseExcentricity,
            EffectiveWidth,
            ElementName,
            Level
        }
    }
}
