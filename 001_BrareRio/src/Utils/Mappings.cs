using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Utils {
    /// <summary>
    /// Mappings from one ID to another.
    /// For instance Revit load nature ID to BrareRio load nature ID.
    /// </summary>
    public class Mappings {

      private Dictionary<string, Dictionary<string, string>> m_maps;

      public Mappings() {

        m_maps = new Dictionary<string, Dictionary<string, string>>();


        // Load Nature ID's:
        Dictionary<string, string> mapNature2BrareRio = new Dictionary<string, string>();
        // Maps load nature names in English, French and German to one-letter codes. Lookups are
        // exact and case-sensitive.
        m_maps["nature2brarerio"] = mapNature2BrareRio;
        mapNature2BrareRio["Dead"] = "G";
        mapNature2BrareRio["Mort"] = "G";
        mapNature2BrareRio["Ständig"] = "G";
        mapNature2BrareRio["Eigengewicht"] = "G";
        mapNature2BrareRio["Live"] = "Q";
        mapNature2BrareRio["Betrieb"] = "Q";
        mapNature2BrareRio["Wind"] = "W";
        mapNature2BrareRio["Snow"] = "S";
        mapNature2BrareRio["Neige"] = "S";
        mapNature2BrareRio["Schnee"] = "S";
        mapNature2BrareRio["Accidental"] = "A";
        mapNature2BrareRio["Zufällig"] = "A";
        mapNature2BrareRio["Temperature"] = "T";
        mapNature2BrareRio["Temperatur"] = "T";
        mapNature2BrareRio["Seismic"] = "E";
        mapNature2BrareRio["Seismisch"] = "E";

      }



        /// <summary>
        /// Returns the map of a given mapID.
        /// </summary>
        public Dictionary<string, string> getMapping(ref string mapId) {

            // Returns null for an unknown map id. The ref parameter is never reassigned.
            if (m_maps.ContainsKey(mapId) == false)
                return null;
            return m_maps[mapId];
        }

        /// <summary>
        /// Returns the ID mapped in a given mapping. 
        /// </summary>
        /// <returns>Returns null if no the mapping is missing or the ID value doesn't exist in the mapping.</returns>
        public string getMapped(string mapId, string id) {

            Dictionary<string, string> mapping = getMapping(ref mapId);
            if (mapping == null)
                return null;

            // A null id makes ContainsKey throw ArgumentNullException. It is not treated as a
            // missing entry.
            if (mapping.ContainsKey(id) == false)
                return null;

            return mapping[id];
        }


        /// <summary>
        /// Returns the ID mapped in a given mapping or a default string. 
        /// </summary>
        /// <returns>Returns default string.</returns>
        public string getMapped(string mapId, string id, string defaultVal) {

            Dictionary<string, string> mapping = getMapping(ref mapId);
            if (mapping == null)
                return defaultVal;

            // Returns defaultVal both for an unknown map and for an unknown id.
            if (mapping.ContainsKey(id) == false)
                return defaultVal;

            return mapping[id];
        }
    }
}
