// Stand-in for Revit's API (Autodesk.Revit.DB): views placed on sheets, their viewers (viewports
// with labels), category visibility in a view, and the DWG export, which writes a small plain file
// that names the views and the options and makes no drawing. Written from the project's calls; the
// setters are how a host (a test or example) lays out a sheet.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public partial class UV
  {
    public static UV operator *(UV a, double s) { return new UV(a.U * s, a.V * s); }
  }

  public partial class View
  {
    private readonly HashSet<ElementId> m_hiddenCategories = new HashSet<ElementId>();
    public int Scale { get; set; } = 100;
    /// <summary>The view's extents on the sheet, in feet of paper.</summary>
    public BoundingBoxUV Outline { get; set; } = new BoundingBoxUV();
    public XYZ Origin { get; set; } = XYZ.Zero;
    public XYZ RightDirection { get; set; } = XYZ.BasisX;
    public XYZ UpDirection { get; set; } = XYZ.BasisY;
    public XYZ ViewDirection { get; set; } = XYZ.BasisZ;

    public bool getVisibility(Category category) { return !m_hiddenCategories.Contains(category.Id); }

    /// <summary>A change is undone by a rollback.</summary>
    public void setVisibility(Category category, bool visible)
    {
      bool was = getVisibility(category);
      Document.change(() => show(category.Id, was));
      show(category.Id, visible);
    }

    private void show(ElementId category, bool visible)
    {
      if (visible) m_hiddenCategories.Remove(category); else m_hiddenCategories.Add(category);
    }
  }

  public partial class ViewSection : View { public ViewSection(Document document) : base(document) { } }

  public partial class ViewSheet : View
  {
    public ViewSheet(Document document) : base(document) { }
    public string SheetNumber { get; set; } = "";
    /// <summary>The views that the host placed on the sheet.</summary>
    public List<View> PlacedViews { get; } = new List<View>();

    /// <summary>A new set each time, as Revit gives.</summary>
    public ViewSet Views
    {
      get
      {
        var views = new ViewSet();
        foreach (View v in PlacedViews) views.Insert(v);
        return views;
      }
    }
  }

  public partial class Element
  {
    /// <summary>The view that owns a view-specific element, such as a viewer on a sheet.</summary>
    public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
    /// <summary>A viewer's label on its owner view, part of its box while labels are shown there.</summary>
    public BoundingBoxXYZ LabelBox { get; set; }

    private BoundingBoxXYZ withLabel(View view, BoundingBoxXYZ box)
    {
      if (LabelBox == null || view.Id != OwnerViewId || !view.getVisibility(Document.Settings.Categories[BuiltInCategory.OST_ViewportLabel]))
        return box;
      return boxAround(new[] { box.Min, box.Max, LabelBox.Min, LabelBox.Max });
    }
  }

  public partial class DWGExportOptions
  {
    public bool ExportingAreas { get; set; }
    public SolidGeometry ExportOfSolids { get; set; }
    public ACADVersion FileVersion { get; set; } = ACADVersion.Default;
    public string LayerMapping { get; set; } = "";
    public LineScaling LineScaling { get; set; }
    public bool MergedViews { get; set; }
    public PropOverrideMode PropOverrides { get; set; }
    public bool SharedCoords { get; set; }
    public ExportUnit TargetUnit { get; set; } = ExportUnit.Default;
  }

  public partial class Document
  {
    /// <summary>Writes folder\name.dwg: a plain text naming the views and the options.</summary>
    public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
    {
      var lines = new List<string> { "DWG stand-in: no drawing" };
      foreach (ElementId id in views)
        lines.Add("View: " + get_Element(id).Name + " (" + id + ")");
      foreach (var p in typeof(DWGExportOptions).GetProperties().OrderBy(p => p.Name))
        lines.Add(p.Name + ": " + p.GetValue(options));
      System.IO.File.WriteAllLines(System.IO.Path.Combine(folder, name + ".dwg"), lines);
      return true;
    }
  }
}
