// Stand-in for Revit's API (Autodesk.Revit.DB.Structure): structural loads, their load cases and
// load natures. A load names its case, and a case its number and nature, through the parameters
// that the host gives them. Written from the project's calls.
namespace Autodesk.Revit.DB.Structure
{
  public partial class LoadBase : Element { public LoadBase(Document document) : base(document) { } }
  public partial class LoadCase : Element { public LoadCase(Document document) : base(document) { } }
  public partial class LoadNature : Element { public LoadNature(Document document) : base(document) { } }
}

namespace Autodesk.Revit.DB.Analysis
{
  // The project names this namespace in its usings and calls nothing in it; a namespace exists
  // only through a type, so it holds this one.
  internal static class NamespaceHolder { }
}
