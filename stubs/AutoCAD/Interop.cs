// Stand-in for AutoCAD's API (Autodesk.AutoCAD.Interop): the COM document type that the project
// names. Written from the project's calls.
namespace Autodesk.AutoCAD.Interop
{
  public interface AcadDocument { }
}
