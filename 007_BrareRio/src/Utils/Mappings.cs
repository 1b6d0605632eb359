/*
 * Holds named lookup tables that map strings to strings. The constructor builds the only table,
 * "nature2brarerio", which maps load-nature names in several languages to one-letter codes.
 * Lookups by table id and key return null, or a caller-supplied default, when either the table or
 * the key is missing.
 */
using System.Collections.Generic;

namespace BrareRio.Utils
{
  /// <summary>
  /// This class maintains a set of dictionary-dictionary key-value pairs.
  /// </summary>
  public class Mappings
  {
    private Dictionary<string, Dictionary<string, string>> m_maps;

    public Mappings()
    {
      m_maps = new Dictionary<string, Dictionary<string, string>>();

      var nature2BrareRio = new Dictionary<string, string>();
      m_maps["nature2brarerio"] = nature2BrareRio;

      // Several names share one code. For example, "Dead", "Mort", "Ständig" and "Eigengewicht"
      // all map to "G".
      nature2BrareRio["Dead"] = "G";
      nature2BrareRio["Mort"] = "G";
      nature2BrareRio["Ständig"] = "G";
      nature2BrareRio["Eigengewicht"] = "G";

      nature2BrareRio["Live"] = "Q";
      nature2BrareRio["Betrieb"] = "Q";

      nature2BrareRio["Wind"] = "W";

      nature2BrareRio["Snow"] = "S";
      nature2BrareRio["Neige"] = "S";
      nature2BrareRio["Schnee"] = "S";

      nature2BrareRio["Accidental"] = "A";
      nature2BrareRio["Zufällig"] = "A";

      nature2BrareRio["Temperature"] = "T";
      nature2BrareRio["Temperatur"] = "T";

      nature2BrareRio["Seismic"] = "E";
      nature2BrareRio["Seismisch"] = "E";
    }

    /// <summary>
    /// Returns the stored dictionary itself, so changes a caller makes show up in later lookups.
    /// mapId is passed by ref but is never changed.
    /// </summary>
    public Dictionary<string, string> getMapping(ref string mapId)
    {
      if (!m_maps.ContainsKey(mapId))
        return null;
      return m_maps[mapId];
    }

    public string getMapped(string mapId, string id)
    {
      var map = getMapping(ref mapId);
      if (map == null)
        return null;
      if (!map.ContainsKey(id))
        return null;
      return map[id];
    }

    /// <summary>
    /// Keys use the default case-sensitive comparer. For example, getMapped("nature2brarerio",
    /// "dead", "X") returns "X", while "Dead" returns "G".
    /// </summary>
    public string getMapped(string mapId, string id, string defaultVal)
    {
      var map = getMapping(ref mapId);
      if (map == null)
        return defaultVal;
      if (!map.ContainsKey(id))
        return defaultVal;
      return map[id];
    }
  }
}
