// Stand-in for Revit's API (Autodesk.Revit.DB): elements, their ids, categories and parameters,
// kept in memory by their document. Written from the project's calls; the public constructors
// and setters that Revit keeps to itself are how a host (a test or example) builds a model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
  public partial class ElementId
  {
    public ElementId(int id) { IntegerValue = id; }
    public int IntegerValue { get; }
    public static ElementId InvalidElementId { get { return new ElementId(-1); } }

    public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
    public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    public override bool Equals(object obj) { return obj is ElementId && ((ElementId)obj).IntegerValue == IntegerValue; }
    public override int GetHashCode() { return IntegerValue; }
    public override string ToString() { return IntegerValue.ToString(); }
  }

  public partial class Element
  {
    private GeometryElement m_geometry;
    private readonly List<Parameter> m_parameters = new List<Parameter>();
    private readonly Dictionary<Definition, Parameter> m_boundParameters = new Dictionary<Definition, Parameter>();
    internal readonly Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();
    private readonly Dictionary<ElementId, BoundingBoxXYZ> m_boxes = new Dictionary<ElementId, BoundingBoxXYZ>();

    /// <summary>Adds the new element to the document.</summary>
    public Element(Document document)
    {
      Document = document;
      Id = document.register(this);
    }

    public ElementId Id { get; }
    public Document Document { get; }
    public Category Category { get; set; }
    public virtual string Name { get; set; } = "";
    /// <summary>
    /// The id is built from the document's hash code and the element id in hex, not from Revit's
    /// GUID-based form, so it need not match between sessions.
    /// </summary>
    public string UniqueId { get { return Document.GetHashCode().ToString("x8") + "-" + Id.IntegerValue.ToString("x8"); } }
    public MaterialSet Materials { get; } = new MaterialSet();
    public Level Level { get; set; }
    public Location Location { get; set; }
    public AnalyticalModel AnalyticalModel { get; set; }
    public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    public ElementId GetTypeId() { return TypeId; }
    public AnalyticalModel GetAnalyticalModel() { return AnalyticalModel; }

    /// <summary>Setting the geometry gives its faces and edges references to this element.</summary>
    public GeometryElement Geometry
    {
      get { return m_geometry; }
      set { m_geometry = value; if (value != null) value.stamp(Id, ""); }
    }

    /// <summary>
    /// The options are ignored and the stored geometry is returned as it is; in Revit they choose
    /// the detail level, the view and whether references are computed.
    /// </summary>
    public GeometryElement get_Geometry(Options options) { return m_geometry; }

    public GeometryObject GetGeometryObjectFromReference(Reference reference)
    {
      if (reference == null || reference.ElementId != Id || m_geometry == null) return null;
      return m_geometry.find(reference.m_stable);
    }

    /// <summary>A box the host set for the view (with a viewer's label while shown), or else the box of the element's geometry.</summary>
    public BoundingBoxXYZ get_BoundingBox(View view)
    {
      BoundingBoxXYZ box;
      if (view != null && m_boxes.TryGetValue(view.Id, out box)) return withLabel(view, box);
      if (m_geometry == null) return null;
      var faces = new List<PlanarFace>();
      var points = new List<XYZ>();
      m_geometry.collect(faces, points);
      return points.Count == 0 ? null : boxAround(points);
    }

    private static BoundingBoxXYZ boxAround(IList<XYZ> points)
    {
      return new BoundingBoxXYZ
      {
        Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
        Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
      };
    }

    public void set_BoundingBox(View view, BoundingBoxXYZ box) { m_boxes[view.Id] = box; }

    /// <summary>Adds a parameter with a value whose type gives the storage type.</summary>
    public Parameter AddParameter(Definition definition, object value)
    {
      var p = new Parameter(this, definition, Parameter.storageTypeOf(value));
      p.m_value = value is bool ? ((bool)value ? 1 : 0) : value;
      m_parameters.Add(p);
      return p;
    }

    /// <summary>The element's own parameters, then those that project bindings give its category.</summary>
    public ParameterSet Parameters
    {
      get
      {
        var all = new List<Parameter>(m_parameters);
        foreach (Definition def in Document.ParameterBindings.definitionsFor(Category))
        {
          Parameter p;
          if (!m_boundParameters.TryGetValue(def, out p))
          {
            p = new Parameter(this, def, StorageType.String);
            p.m_storageType = Parameter.storageTypeOf(def.ParameterType);
            m_boundParameters[def] = p;
          }
          all.Add(p);
        }
        return new ParameterSet(all);
      }
    }

    public Parameter get_Parameter(BuiltInParameter parameterId)
    {
      return Parameters.m_items.FirstOrDefault(p => p.Definition is InternalDefinition && ((InternalDefinition)p.Definition).BuiltInParameter == parameterId);
    }

    public Parameter get_Parameter(string name) { return Parameters.m_items.FirstOrDefault(p => p.Definition.Name == name); }
    public Parameter get_Parameter(Definition definition) { return Parameters.m_items.FirstOrDefault(p => p.Definition == definition); }

    /// <summary>The parameter of the shared parameter with that GUID, or null.</summary>
    public Parameter get_Parameter(Guid guid)
    {
      return Parameters.m_items.FirstOrDefault(p => p.Definition is ExternalDefinition && ((ExternalDefinition)p.Definition).GUID == guid);
    }

    internal Parameter parameterById(ElementId id) { return Parameters.m_items.FirstOrDefault(p => p.Id == id); }

    public Entity GetEntity(Schema schema)
    {
      Entity e;
      return m_entities.TryGetValue(schema.GUID, out e) ? e : new Entity();
    }

    public void SetEntity(Entity entity)
    {
      Guid key = entity.Schema.GUID;
      Entity old;
      bool had = m_entities.TryGetValue(key, out old);
      Document.change(() => { if (had) m_entities[key] = old; else m_entities.Remove(key); });
      m_entities[key] = entity;
    }

    public bool DeleteEntity(Schema schema)
    {
      Entity old;
      if (!m_entities.TryGetValue(schema.GUID, out old)) return false;
      Document.change(() => m_entities[schema.GUID] = old);
      return m_entities.Remove(schema.GUID);
    }
  }

  public partial class ElementType : Element { public ElementType(Document document) : base(document) { } }
  public partial class ProjectInfo : Element { public ProjectInfo(Document document) : base(document) { } }
  public partial class Material : Element { public Material(Document document) : base(document) { } }

  public partial class Level : Element { public Level(Document document) : base(document) { } }

  public partial class HostObject : Element { public HostObject(Document document) : base(document) { } }
  public partial class Wall : HostObject { public Wall(Document document) : base(document) { } }
  public partial class Floor : HostObject { public Floor(Document document) : base(document) { } }

  public partial class HostObjAttributes : ElementType
  {
    public HostObjAttributes(Document document) : base(document) { }
    public CompoundStructure CompoundStructure { get; set; }
    public CompoundStructure GetCompoundStructure() { return CompoundStructure; }
  }

  public partial class CompoundStructure
  {
    private readonly List<CompoundStructureLayer> m_layers;
    public CompoundStructure(IList<CompoundStructureLayer> layers) { m_layers = layers.ToList(); }
    public IList<CompoundStructureLayer> GetLayers() { return m_layers.ToList(); }
  }

  public partial class CompoundStructureLayer
  {
    public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
    {
      Width = width;
      Function = function;
      MaterialId = materialId;
    }
    public double Width { get; set; }
    public MaterialFunctionAssignment Function { get; set; }
    public ElementId MaterialId { get; set; }
  }

  public partial class Family : Element
  {
    public Family(Document document) : base(document) { }
    public bool IsInPlace { get; set; }
    public bool IsEditable { get; set; } = true;
  }

  public partial class FamilySymbol : ElementType
  {
    public FamilySymbol(Document document) : base(document) { }
    public Family Family { get; set; }
  }

  public partial class FamilyInstance : Element
  {
    public FamilyInstance(Document document) : base(document) { }

    /// <summary>The symbol's own geometry, before any cut or join in the project.</summary>
    public GeometryElement OriginalGeometry { get; set; }
    /// <summary>
    /// The options are ignored here, as in get_Geometry, where Revit would apply them.
    /// </summary>
    public GeometryElement GetOriginalGeometry(Options options) { return OriginalGeometry; }
  }

  public partial class BeamSystem : Element
  {
    public BeamSystem(Document document) : base(document) { }
    public CurveArray Profile { get; set; }
  }

  public partial class Location { }
  public partial class LocationPoint : Location { public XYZ Point { get; set; } }
  public partial class LocationCurve : Location { public Curve Curve { get; set; } }

  public partial class SketchPlane : Element
  {
    public SketchPlane(Document document) : base(document) { }
    public Plane Plane { get; set; }
  }

  public partial class ModelCurve : Element
  {
    public ModelCurve(Document document) : base(document) { }
    public Curve GeometryCurve { get; set; }
    public SketchPlane SketchPlane { get; set; }
  }

  /// <summary>Not in the native object model, so FilteredElementCollector.OfClass refuses it.</summary>
  public partial class ModelLine : ModelCurve { public ModelLine(Document document) : base(document) { } }

  public partial class Category
  {
    internal Category(BuiltInCategory id, string name) { Id = new ElementId((int)id); Name = name; }
    public ElementId Id { get; }
    public string Name { get; set; }
    public Material Material { get; set; }
  }

  public partial class Categories
  {
    private readonly Dictionary<BuiltInCategory, Category> m_items = new Dictionary<BuiltInCategory, Category>();

    /// <summary>Each category exists once per document, named after its enumeration value.</summary>
    public Category this[BuiltInCategory id]
    {
      get
      {
        Category c;
        // The name is the enumeration name with its four-character prefix removed, for example
        // ProjectInformation for OST_ProjectInformation, not Revit's display name, which can
        // contain spaces and is localized.
        if (!m_items.TryGetValue(id, out c)) m_items[id] = c = new Category(id, id.ToString().Substring(4));
        return c;
      }
    }
  }

  public partial class Settings
  {
    public Categories Categories { get; } = new Categories();
  }

  public abstract partial class Definition
  {
    protected Definition(string name, ParameterType type, BuiltInParameterGroup group)
    {
      Name = name;
      ParameterType = type;
      ParameterGroup = group;
    }
    public string Name { get; }
    public ParameterType ParameterType { get; }
    public BuiltInParameterGroup ParameterGroup { get; }
  }

  public partial class InternalDefinition : Definition
  {
    public InternalDefinition(string name, BuiltInParameter id = BuiltInParameter.INVALID, ParameterType type = ParameterType.Invalid, BuiltInParameterGroup group = BuiltInParameterGroup.INVALID)
      : base(name, type, group)
    {
      BuiltInParameter = id;
    }
    public BuiltInParameter BuiltInParameter { get; }
  }

  public partial class Parameter
  {
    internal object m_value;
    internal StorageType m_storageType;

    internal Parameter(Element element, Definition definition, StorageType storageType)
    {
      Element = element;
      Definition = definition;
      m_storageType = storageType;
    }

    public Element Element { get; }
    public Definition Definition { get; }
    public StorageType StorageType { get { return m_storageType; } }

    public ElementId Id
    {
      get
      {
        var builtIn = Definition as InternalDefinition;
        if (builtIn != null && builtIn.BuiltInParameter != BuiltInParameter.INVALID) return new ElementId((int)builtIn.BuiltInParameter);
        // For a definition that is not built in, the id is the absolute hash of its name, whereas
        // Revit gives the id of the parameter's own element, so here two names with the same hash
        // get the same id.
        return new ElementId(Math.Abs(Definition.Name.GetHashCode()));
      }
    }

    internal static StorageType storageTypeOf(object value)
    {
      if (value is int || value is bool) return StorageType.Integer;
      if (value is double) return StorageType.Double;
      if (value is string) return StorageType.String;
      if (value is ElementId) return StorageType.ElementId;
      throw new ArgumentException("No storage type for " + value);
    }

    internal static StorageType storageTypeOf(ParameterType type)
    {
      switch (type)
      {
        case ParameterType.Integer: case ParameterType.YesNo: return StorageType.Integer;
        case ParameterType.Material: return StorageType.ElementId;
        case ParameterType.Text: case ParameterType.URL: return StorageType.String;
        default: return StorageType.Double;
      }
    }

    public int AsInteger() { return m_storageType == StorageType.Integer && m_value != null ? (int)m_value : 0; }
    public double AsDouble() { return m_storageType == StorageType.Double && m_value != null ? (double)m_value : 0.0; }
    public string AsString() { return m_storageType == StorageType.String ? (string)m_value : null; }
    public ElementId AsElementId() { return m_storageType == StorageType.ElementId ? (ElementId)m_value ?? ElementId.InvalidElementId : null; }

    public string AsValueString()
    {
      if (m_value == null) return null;
      // This gives the raw value as invariant text and an ElementId as its integer, whereas Revit
      // formats the value for display in the document's units and shows an element by its name.
      return Convert.ToString(m_value is ElementId ? ((ElementId)m_value).IntegerValue : m_value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public bool Set(int value) { return set(StorageType.Integer, value); }
    public bool Set(string value) { return set(StorageType.String, value); }

    /// <summary>A value of another storage type is refused; a change is undone by a rollback.</summary>
    private bool set(StorageType type, object value)
    {
      if (type != m_storageType) return false;
      object old = m_value;
      Element.Document.change(() => m_value = old);
      m_value = value;
      return true;
    }
  }

  public partial class ParameterSet : IEnumerable
  {
    internal readonly List<Parameter> m_items;
    internal ParameterSet(List<Parameter> items) { m_items = items; }
    public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
  }

  /// <summary>The ordered sets of the API: Insert adds an item once.</summary>
  public abstract partial class APISet<T> : IEnumerable
  {
    internal readonly List<T> m_items = new List<T>();
    public int Size { get { return m_items.Count; } }
    public bool IsEmpty { get { return m_items.Count == 0; } }
    public bool Contains(T item) { return m_items.Contains(item); }
    public bool Insert(T item)
    {
      if (m_items.Contains(item)) return false;
      m_items.Add(item);
      return true;
    }
    public void Clear() { m_items.Clear(); }
    public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
  }

  public partial class ElementSet : APISet<Element> { }
  public partial class CategorySet : APISet<Category> { }
  public partial class MaterialSet : APISet<Material> { }

  public partial class ViewSet : APISet<View>
  {
    public ViewSetIterator ForwardIterator() { return new ViewSetIterator(m_items); }
  }

  public partial class ViewSetIterator
  {
    private readonly List<View> m_items;
    private int m_index = -1;
    internal ViewSetIterator(List<View> items) { m_items = items; }
    public bool MoveNext() { return ++m_index < m_items.Count; }
    public object Current { get { return m_items[m_index]; } }
  }

  /// <summary>The ordered arrays of the API.</summary>
  public abstract partial class APIArray<T> : IEnumerable
  {
    internal readonly List<T> m_items = new List<T>();
    public int Size { get { return m_items.Count; } }
    public bool IsEmpty { get { return m_items.Count == 0; } }
    public T this[int index] { get { return m_items[index]; } }
    public void Append(T item) { m_items.Add(item); }
    public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
  }

  public partial class CurveArray : APIArray<Curve> { }
  public partial class CurveArrArray : APIArray<CurveArray> { }
}
