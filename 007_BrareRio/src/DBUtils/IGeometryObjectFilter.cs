namespace BrareRio.DBUtils
{
  /// <summary>
  /// Interface for filter expressions that analyze CAD geometry objects.
  /// </summary>
  public interface IGeometryObjectFilter
  {
    /// <summary>
    /// Returns true when the geometry object should be kept by the collecting code.
    /// </summary>
    bool passesFilter(Autodesk.Revit.DB.GeometryObject geo);
  };
}
