// Stand-in for Revit's API (Autodesk.Revit.DB): the shared parameter file. It is a real text file
// in a plain form of this stand-in's own, one line a group or parameter:
//   GROUP <tab> id <tab> name
//   PARAM <tab> guid <tab> name <tab> parameter type <tab> group id <tab> visible (1 or 0)
// Written from the project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public partial class ExternalDefinition : Definition
  {
    internal ExternalDefinition(string name, ParameterType type, Guid guid, bool visible)
      : base(name, type, BuiltInParameterGroup.INVALID)
    {
      GUID = guid;
      Visible = visible;
    }

    public Guid GUID { get; }
    public bool Visible { get; }

    /// <summary>Definitions read from the file at different times are the same parameter.</summary>
    public override bool Equals(object obj) { return obj is ExternalDefinition && ((ExternalDefinition)obj).GUID == GUID; }
    public override int GetHashCode() { return GUID.GetHashCode(); }
  }

  public partial class DefinitionFile
  {
    internal DefinitionFile(string filename)
    {
      Filename = filename;
      Groups = new DefinitionGroups(this);
      foreach (string line in File.ReadAllLines(filename).Where(l => l.Length > 0 && !l.StartsWith("#")))
      {
        string[] f = line.Split('\t');
        if (f[0] == "GROUP" && f.Length == 3)
          Groups.m_items.Add(new DefinitionGroup(this, int.Parse(f[1]), f[2]));
        else if (f[0] == "PARAM" && f.Length == 6)
        {
          DefinitionGroup g = Groups.m_items.First(x => x.m_id == int.Parse(f[4]));
          g.Definitions.m_items.Add(new ExternalDefinition(f[2], (ParameterType)Enum.Parse(typeof(ParameterType), f[3]), new Guid(f[1]), f[5] == "1"));
        }
        else
          throw new Autodesk.Revit.Exceptions.InvalidOperationException("Malformed shared parameter file: " + line);
      }
    }

    public string Filename { get; }
    public DefinitionGroups Groups { get; }

    internal void save()
    {
      var lines = new List<string> { "# shared parameters (plain form of the Revit stand-in)" };
      foreach (DefinitionGroup g in Groups.m_items)
      {
        lines.Add("GROUP\t" + g.m_id + "\t" + g.Name);
        foreach (ExternalDefinition d in g.Definitions.m_items)
          lines.Add(string.Join("\t", "PARAM", d.GUID, d.Name, d.ParameterType, g.m_id, d.Visible ? "1" : "0"));
      }
      File.WriteAllLines(Filename, lines);
    }
  }

  public partial class DefinitionGroups
  {
    private readonly DefinitionFile m_file;
    internal readonly List<DefinitionGroup> m_items = new List<DefinitionGroup>();
    internal DefinitionGroups(DefinitionFile file) { m_file = file; }

    public DefinitionGroup this[string name] { get { return m_items.FirstOrDefault(g => g.Name == name); } }

    public DefinitionGroup Create(string name)
    {
      if (this[name] != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The group " + name + " exists already.");
      var g = new DefinitionGroup(m_file, m_items.Count == 0 ? 1 : m_items.Max(x => x.m_id) + 1, name);
      m_items.Add(g);
      m_file.save();
      return g;
    }
  }

  public partial class DefinitionGroup
  {
    internal readonly int m_id;
    internal DefinitionGroup(DefinitionFile file, int id, string name)
    {
      m_id = id;
      Name = name;
      Definitions = new Definitions(file);
    }
    public string Name { get; }
    public Definitions Definitions { get; }
  }

  public partial class Definitions
  {
    private readonly DefinitionFile m_file;
    internal readonly List<ExternalDefinition> m_items = new List<ExternalDefinition>();
    internal Definitions(DefinitionFile file) { m_file = file; }

    public Definition this[string name] { get { return m_items.FirstOrDefault(d => d.Name == name); } }

    public Definition Create(string name, ParameterType type, bool visible)
    {
      if (this[name] != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter " + name + " exists already.");
      var d = new ExternalDefinition(name, type, Guid.NewGuid(), visible);
      m_items.Add(d);
      m_file.save();
      return d;
    }

    /// <summary>Returns the number of definitions removed from the file.</summary>
    public int Erase(Definition definition)
    {
      int n = m_items.RemoveAll(d => d.Equals(definition));
      m_file.save();
      return n;
    }
  }
}
