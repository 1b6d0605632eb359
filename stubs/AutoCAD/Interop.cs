// Stand-in for AutoCAD: the COM document type that the sheet export's IAcadDocuments returns.
namespace Autodesk.AutoCAD.Interop
{
    public interface AcadDocument
    {
    }
}

// ContextualUI imports this namespace but calls nothing in it; the type below only keeps the
// namespace in the stand-in.
namespace Autodesk.AutoCAD.Geometry
{
    static class GeometryNamespace
    {
    }
}
