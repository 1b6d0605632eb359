// Stand-in for Revit's API (Autodesk.Revit.DB): the family load callback. Written from the
// project's calls.
namespace Autodesk.Revit.DB
{
  public enum FamilySource { Family, Project }

  public interface IFamilyLoadOptions
  {
    bool OnFamilyFound(bool familyInUse, ref bool overwriteParameterValues);
    bool OnSharedFamilyFound(Family sharedFamily, bool familyInUse, ref FamilySource source, ref bool overwriteParameterValues);
  }
}
