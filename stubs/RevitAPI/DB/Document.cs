// Stand-in for Revit's API (Autodesk.Revit.DB): a document that keeps its elements, views,
// parameter bindings and transactions in memory. Written from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public partial class Document
  {
    private readonly SortedDictionary<int, Element> m_elements = new SortedDictionary<int, Element>();
    private int m_nextId = 1000;
    internal Transaction m_transaction;
    internal readonly List<Action> m_undo = new List<Action>();

    /// <summary>Opens a document in the session; a family document's path may be empty.</summary>
    public Document(Autodesk.Revit.ApplicationServices.Application application, string pathName = "", bool isFamilyDocument = false)
    {
      Application = application;
      PathName = pathName ?? "";
      IsFamilyDocument = isFamilyDocument;
      ParameterBindings = new BindingMap(this);
      Create = new Autodesk.Revit.Creation.Document(this);
      ProjectInformation = new ProjectInfo(this) { Category = Settings.Categories[BuiltInCategory.OST_ProjectInformation] };
      application.Documents.m_items.Add(this);
    }

    public Autodesk.Revit.ApplicationServices.Application Application { get; }
    public Autodesk.Revit.Creation.Document Create { get; }
    public string PathName { get; set; }
    public string Title
    {
      get { return PathName.Length == 0 ? m_title : System.IO.Path.GetFileNameWithoutExtension(PathName.Replace('\\', '/')); }
      set { m_title = value; }
    }
    private string m_title = "Project1";
    public bool IsFamilyDocument { get; }
    public View ActiveView { get; set; }
    public ProjectInfo ProjectInformation { get; }
    public Settings Settings { get; } = new Settings();
    public BindingMap ParameterBindings { get; }

    internal ElementId register(Element e)
    {
      int id = m_nextId++;
      m_elements[id] = e;
      return new ElementId(id);
    }

    internal IEnumerable<Element> Elements { get { return m_elements.Values; } }

    /// <summary>Records how to undo a change; changes need an open transaction.</summary>
    internal void change(Action undo)
    {
      if (m_transaction == null)
        throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
      m_undo.Add(undo);
    }

    /// <summary>Adds an element made by a command, so that a rollback takes it out again.</summary>
    internal T added<T>(T element) where T : Element
    {
      int id = element.Id.IntegerValue;
      change(() => m_elements.Remove(id));
      return element;
    }

    public Element get_Element(ElementId id)
    {
      Element e;
      return id != null && m_elements.TryGetValue(id.IntegerValue, out e) ? e : null;
    }

    public Element GetElement(ElementId id) { return get_Element(id); }
    public Element GetElement(Reference reference) { return reference == null ? null : get_Element(reference.ElementId); }

    /// <summary>Takes the document out of the session.</summary>
    public bool Close(bool saveModified)
    {
      if (m_transaction != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction is open.");
      Application.Documents.m_items.Remove(this);
      // The saveModified flag is ignored and nothing is written; in Revit, true saves a modified
      // document before it closes.
      return true;
    }

    /// <summary>
    /// Loads this family document into a project, which must have no open transaction, as a family
    /// of the same title. A family that is there already is replaced only when the options allow
    /// it; otherwise null comes back.
    /// </summary>
    public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
    {
      if (!IsFamilyDocument || targetDocument.m_transaction != null)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("Only a family document loads, into a document with no open transaction.");
      Family existing = targetDocument.Elements.OfType<Family>().FirstOrDefault(f => f.Name == Title);
      if (existing != null)
      {
        bool overwrite = false;
        bool inUse = targetDocument.Elements.OfType<FamilySymbol>().Any(s => s.Family == existing);
        if (!familyLoadOptions.OnFamilyFound(inUse, ref overwrite)) return null;
        // The overwrite flag that OnFamilyFound sets is never read, and the family that was found
        // comes back unchanged; in Revit, a callback that returns true reloads the family over it.
        return existing;
      }
      // No family types (FamilySymbol) are made for the new family, whereas Revit brings the
      // family's types into the project with it.
      return new Family(targetDocument) { Name = Title };
    }

    /// <summary>Opens the family as a family document of the session.</summary>
    public Document EditFamily(Family loadedFamily)
    {
      if (loadedFamily.IsInPlace || !loadedFamily.IsEditable)
        throw new Autodesk.Revit.Exceptions.ArgumentException("The family cannot be edited.");
      // The returned family document holds nothing but its project information; Revit opens it
      // with the family's own elements and types.
      return new Document(Application, "", true) { Title = loadedFamily.Name };
    }

    /// <summary>
    /// Casts a ray from origin along direction through every element's faces and returns each
    /// hit with its distance from the origin.
    /// </summary>
    public IList<ReferenceWithContext> FindReferencesWithContextByDirection(XYZ origin, XYZ direction, View3D view3d)
    {
      XYZ dir = direction.Normalize();
      var ray = new Line(origin, dir, 0, double.MaxValue, true);
      var hits = new List<ReferenceWithContext>();
      // The view3d argument is ignored, so every element with geometry is searched whatever the
      // view shows, while Revit searches only the elements visible in that 3D view; only planar
      // faces are tested here.
      foreach (Element e in m_elements.Values)
      {
        if (e.Geometry == null) continue;
        var faces = new List<PlanarFace>();
        e.Geometry.collect(faces, new List<XYZ>());
        foreach (PlanarFace f in faces)
        {
          IntersectionResultArray results;
          if (f.Reference != null && f.Intersect(ray, out results) == SetComparisonResult.Overlap)
            hits.Add(new ReferenceWithContext(f.Reference, results[0].Parameter));
        }
      }
      return hits.OrderBy(h => h.Proximity).ToList();
    }
  }

  public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

  /// <summary>One transaction may be open in a document; RollBack undoes its changes.</summary>
  public partial class Transaction : IDisposable
  {
    private readonly Document m_document;
    private string m_name;
    private TransactionStatus m_status = TransactionStatus.Uninitialized;

    public Transaction(Document document) : this(document, "") { }
    public Transaction(Document document, string name) { m_document = document; m_name = name; }

    public bool HasStarted() { return m_status == TransactionStatus.Started; }

    public TransactionStatus Start(string name) { m_name = name; return Start(); }

    public TransactionStatus Start()
    {
      if (m_document.m_transaction != null)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is open in the document.");
      if (string.IsNullOrEmpty(m_name))
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has no name.");
      m_document.m_transaction = this;
      m_document.m_undo.Clear();
      return m_status = TransactionStatus.Started;
    }

    public TransactionStatus Commit()
    {
      end();
      return m_status = TransactionStatus.Committed;
    }

    public TransactionStatus RollBack()
    {
      end();
      for (int i = m_document.m_undo.Count - 1; i >= 0; i--) m_document.m_undo[i]();
      m_document.m_undo.Clear();
      return m_status = TransactionStatus.RolledBack;
    }

    private void end()
    {
      if (m_status != TransactionStatus.Started)
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
      m_document.m_transaction = null;
    }

    public void Dispose()
    {
      if (HasStarted()) RollBack();
    }
  }

  public abstract partial class Binding { }

  public abstract partial class ElementBinding : Binding
  {
    protected ElementBinding(CategorySet categories) { Categories = categories; }
    public CategorySet Categories { get; }
  }

  public partial class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet categories) : base(categories) { } }

  /// <summary>The project parameters: definitions bound to categories.</summary>
  public partial class BindingMap
  {
    private readonly Document m_document;
    private readonly List<KeyValuePair<Definition, Binding>> m_items = new List<KeyValuePair<Definition, Binding>>();
    internal BindingMap(Document document) { m_document = document; }

    public bool Contains(Definition key) { return m_items.Any(i => i.Key.Equals(key)); }

    public bool Insert(Definition key, Binding item) { return Insert(key, item, BuiltInParameterGroup.PG_DATA); }

    /// <summary>A null or already bound definition is refused.</summary>
    public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
    {
      if (key == null || item == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("key");
      if (Contains(key)) return false;
      var entry = new KeyValuePair<Definition, Binding>(key, item);
      m_document.change(() => m_items.Remove(entry));
      m_items.Add(entry);
      return true;
    }

    public bool Remove(Definition key)
    {
      int index = m_items.FindIndex(i => i.Key.Equals(key));
      if (index < 0) return false;
      var entry = m_items[index];
      m_document.change(() => m_items.Insert(index, entry));
      m_items.RemoveAt(index);
      return true;
    }

    internal IEnumerable<Definition> definitionsFor(Category category)
    {
      return m_items.Where(i => category != null && ((ElementBinding)i.Value).Categories.Contains(category)).Select(i => i.Key);
    }

    public DefinitionBindingMapIterator ForwardIterator() { return new DefinitionBindingMapIterator(m_items.ToList()); }
  }

  public partial class DefinitionBindingMapIterator
  {
    private readonly List<KeyValuePair<Definition, Binding>> m_items;
    private int m_index = -1;
    internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, Binding>> items) { m_items = items; }
    public bool MoveNext() { return ++m_index < m_items.Count; }
    public Definition Key { get { return m_items[m_index].Key; } }
  }

  public partial class View : Element
  {
    public View(Document document) : base(document) { }
    public bool IsTemplate { get; set; }
    public string ViewName { get { return Name; } }
    /// <summary>The elements that the view shows, which a collector on the view yields.</summary>
    public HashSet<ElementId> ShownElements { get; } = new HashSet<ElementId>();
  }

  public partial class View3D : View { public View3D(Document document) : base(document) { } }
}
