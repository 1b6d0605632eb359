// Stand-in for Revit's API (Autodesk.Revit.DB): the enumerations that the project names.
namespace Autodesk.Revit.DB
{
  public enum StorageType { None, Integer, Double, String, ElementId }

  /// <summary>
  /// Revit's enumeration has far more categories than these, so in this stub a cast from any other
  /// category id gives a value with no name.
  /// </summary>
  public enum BuiltInCategory
  {
    OST_ProjectInformation = -2003101,
    OST_Views = -2000279,
    OST_Sheets = -2003100,
    OST_Viewers = -2000278,
    OST_ViewportLabel = -2000515,
    OST_Walls = -2000011,
    OST_Floors = -2000032,
    OST_Lines = -2000051,
  }

  public enum BuiltInParameter
  {
    INVALID = -1,
    FAMILY_BASE_LEVEL_PARAM = -1001107,
    INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM = -1001376,
    HOST_LOAD_CASE_PARAM = -1011001,
    HOST_LOAD_CASE_NATURE_PARAM = -1011002,
    LOAD_CASE_PARAM = -1011003,
    STRUCTURAL_MATERIAL_TYPE = -1012001,
    PHY_MATERIAL_PARAM_CLASS = -1012002,
    PHY_MATERIAL_PARAM_SUBCLASS = -1012003,
    PHY_MATERIAL_PARAM_CONCRETE_COMPRESSION = -1012004,
    PHY_MATERIAL_PARAM_MINIMUM_TENSILE_STRENGTH = -1012005,
    PHY_MATERIAL_PARAM_MINIMUM_YIELD_STRESS = -1012006,
    PHY_MATERIAL_PARAM_SHEAR_MODULUS_X = -1012007,
    PHY_MATERIAL_PARAM_THERM_EXPAN_COEFF_X = -1012008,
    PHY_MATERIAL_PARAM_UNIT_WEIGHT = -1012009,
    PHY_MATERIAL_PARAM_YOUNG_MODULUS_X = -1012010,
    VIEW_NAME = -1005112,
    SHEET_NAME = -1005113,
    SHEET_NUMBER = -1005114,
    VIEWPORT_SHEET_NUMBER = -1005115,
    VIEWER_ANNOTATION_CROP_ACTIVE = -1005116,
  }

  public enum BuiltInParameterGroup { INVALID = -1, PG_DATA, PG_TEXT, PG_IDENTITY_DATA, PG_MATERIALS, PG_GEOMETRY, PG_STRUCTURAL }

  public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo }

  public enum UnitType { UT_Undefined = -2, UT_Custom = -1, UT_Length = 0, UT_Area, UT_Volume, UT_Angle }

  public enum DisplayUnitType
  {
    DUT_UNDEFINED = -2, DUT_METERS = 0, DUT_CENTIMETERS, DUT_MILLIMETERS, DUT_DECIMAL_FEET, DUT_FEET_FRACTIONAL_INCHES,
    DUT_FRACTIONAL_INCHES, DUT_DECIMAL_INCHES, DUT_METERS_CENTIMETERS
  }

  public enum ACADVersion { Default, R2000, R2004, R2007, R2010 }
  public enum ExportUnit { Default, Millimeter, Centimeter, Meter }
  public enum LineScaling { ViewScale, ModelSpace, PaperSpace }
  public enum PropOverrideMode { ByEntity, ByLayer, NewLayer }
  public enum SolidGeometry { Polymesh }

  public enum MaterialFunctionAssignment { Structure, Finish1 }
}

namespace Autodesk.Revit.ApplicationServices
{
  public enum LanguageType { Unknown = -1, English_USA = 0, German, French }
}
