/*
 * Checks the library's material and load helpers against documents built in memory. The first test
 * gives three materials a structural asset, a property set holding only parameters, or nothing. It
 * feeds values in internal units and expects them back in MPa and kN/m³, then walks the cases in
 * which an element's material is found. The second test reads an area load's loops, its load case,
 * the case's number and its nature, including when those parameters are missing.
 */
extern alias lib001;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using lib001::BrareRio.DBUtils;
using lib001::BrareRio.Utils;
using Xunit;

namespace Lib001Tests
{
  public class MaterialsAndLoadsTests
  {
    // Revit keeps pressures in kg/(ft s²) and unit weights in kg/(ft² s²).
    static double pressure(double megaPascal) { return megaPascal * 1e6 * 0.3048; }
    /// <summary>
    /// Like pressure, which turns 30 MPa into 30e6 × 0.3048 = 9.144e6, this turns 25 kN/m³ into
    /// 25000 × 0.09290304 ≈ 2322.58.
    /// </summary>
    static double unitWeight(double kiloNewtonPerCubicMeter) { return kiloNewtonPerCubicMeter * 1e3 * 0.3048 * 0.3048; }

    [Fact]
    public void MaterialsOfElementsAndTheirPropertiesThroughAssetAspectOrNeither()
    {
      var doc = new Document(Host.App, "/tmp/materials.rvt");
      var concrete = new Material(doc) { Name = "Concrete" };
      var asset = new StructuralAsset("C30/37", StructuralAssetClass.Concrete)
      {
        SubClass = "C30/37", YoungModulus = new XYZ(pressure(33000), 0, 0), UnitWeight = unitWeight(25), ConcreteCompression = pressure(30)
      };
      // Concrete gets its values from a StructuralAsset wrapped in a property set element.
      concrete.StructuralAssetId = new PropertySetElement(doc, asset).Id;
      var steel = new Material(doc) { Name = "Steel" };
      // Steel's property set has no asset, so its class, modulus and yield stress can only come
      // from the set's parameters.
      var aspect = new PropertySetElement(doc, null);
      aspect.AddParameter(new InternalDefinition("Class", BuiltInParameter.PHY_MATERIAL_PARAM_CLASS), (int)StructuralMaterialType.Steel);
      aspect.AddParameter(new InternalDefinition("E", BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MODULUS_X), pressure(210000));
      aspect.AddParameter(new InternalDefinition("fy", BuiltInParameter.PHY_MATERIAL_PARAM_MINIMUM_YIELD_STRESS), pressure(355));
      steel.StructuralAssetId = aspect.Id;
      var plain = new Material(doc) { Name = "Paint" };

      MaterialProperties p;
      // On reading back, each value is converted to MPa or kN/m³ and compared to 6 or 9 decimal
      // places.
      Assert.True(MaterialHelper.getMaterialProperties(concrete, out p));
      Assert.Equal(StructuralMaterialType.Concrete, p.Class);
      Assert.Equal("C30/37", p.SubClass);
      Assert.Equal(33000, p.YoungModulusX, 6);
      Assert.Equal(25, p.UnitWeight, 9);
      Assert.Equal(30, p.ConcreteCompression, 9);
      Assert.True(MaterialHelper.getMaterialProperties(steel, out p));
      Assert.Equal(210000, p.YoungModulusX, 6);
      Assert.Equal(355, p.YieldStress, 9);
      Assert.Equal(StructuralMaterialType.Steel, MaterialHelper.getMaterialType(steel.Id, doc));
      // A material without a structural asset gives false and Undefined, and so does an invalid
      // element id.
      Assert.False(MaterialHelper.getMaterialProperties(plain, out p));
      Assert.Equal(StructuralMaterialType.Undefined, MaterialHelper.getMaterialType(plain));
      Assert.Equal(StructuralMaterialType.Undefined, MaterialHelper.getMaterialType(ElementId.InvalidElementId, doc));

      // The element's material: the type's structural layer, a structural layer's category
      // material, the instance's material parameter, its one face material, or none.
      var wallType = new HostObjAttributes(doc)
      {
        CompoundStructure = new CompoundStructure(new List<CompoundStructureLayer> {
          new CompoundStructureLayer(0.05, MaterialFunctionAssignment.Finish1, plain.Id),
          new CompoundStructureLayer(0.3, MaterialFunctionAssignment.Structure, concrete.Id) }) { StructuralMaterialIndex = 1 }
      };
      // StructuralMaterialIndex 1 picks the concrete layer rather than the finish layer at index
      // 0.
      Assert.Equal(concrete.Id, MaterialHelper.getElementMaterial(new Wall(doc) { TypeId = wallType.Id }));
      var floorType = new HostObjAttributes(doc)
      {
        CompoundStructure = new CompoundStructure(new List<CompoundStructureLayer> {
          new CompoundStructureLayer(0.2, MaterialFunctionAssignment.Structure, ElementId.InvalidElementId) })
      };
      var floors = doc.Settings.Categories[BuiltInCategory.OST_Floors];
      floors.Material = steel;
      // The only structure layer has no material, so the floor category's material, steel, is
      // returned.
      Assert.Equal(steel.Id, MaterialHelper.getElementMaterial(new Floor(doc) { TypeId = floorType.Id, Category = floors }));
      var beam = new FamilyInstance(doc);
      beam.AddParameter(new InternalDefinition("Material", BuiltInParameter.STRUCTURAL_MATERIAL_TYPE), concrete.Id);
      // A family instance without a type structure falls back to its structural material
      // parameter.
      Assert.Equal(concrete.Id, MaterialHelper.getElementMaterial(beam));
      var painted = new FamilyInstance(doc);
      painted.Materials.Insert(plain);
      Assert.Equal(plain.Id, MaterialHelper.getElementMaterial(painted));
      // An instance with neither that parameter nor a face material gives InvalidElementId.
      Assert.Equal(ElementId.InvalidElementId, MaterialHelper.getElementMaterial(new FamilyInstance(doc)));
    }

    [Fact]
    public void AreaLoadLoopsCasesAndNatures()
    {
      var doc = new Document(Host.App, "/tmp/loads.rvt");
      var nature = new LoadNature(doc) { Name = "Schnee" };
      var loadCase = new LoadCase(doc) { Name = "S1" };
      loadCase.AddParameter(new InternalDefinition("Number", BuiltInParameter.HOST_LOAD_CASE_PARAM), 4);
      loadCase.AddParameter(new InternalDefinition("Nature", BuiltInParameter.HOST_LOAD_CASE_NATURE_PARAM), nature.Id);
      var outer = new List<Curve> { Host.Line(0, 0, 4, 0), Host.Line(4, 0, 4, 4), Host.Line(4, 4, 0, 4), Host.Line(0, 4, 0, 0) };
      var hole = new List<Curve> { Host.Line(1, 1, 2, 1), Host.Line(2, 1, 1, 2), Host.Line(1, 2, 1, 1) };
      // The outer 4 × 4 square comes first and the triangular hole second; extractLoops must keep
      // both this order and each loop's curves.
      var load = new AreaLoad(doc) { Loops = { outer, hole } };
      load.AddParameter(new InternalDefinition("Load Case", BuiltInParameter.LOAD_CASE_PARAM), loadCase.Id);

      CurveArrArray loops = LoadHelper.extractLoops(load);
      Assert.Equal(2, loops.Size);
      Assert.Equal(outer, CurveGeometryHelper.toCurveList(loops[0]));
      Assert.Equal(hole, CurveGeometryHelper.toCurveList(loops[1]));
      // Same asserts identity: the helper returns the LoadCase element itself, found through the
      // id in the load's LOAD_CASE_PARAM.
      Assert.Same(loadCase, LoadHelper.getLoadCase(load));
      Assert.Equal(4, LoadHelper.getLoadCaseNumber(loadCase));
      LoadNature found = LoadHelper.getLoadNature(loadCase);
      // The nature is resolved the same way, from the id stored in HOST_LOAD_CASE_NATURE_PARAM.
      Assert.Same(nature, found);

      // Missing parameters give null and 0; a null input throws.
      var bare = new LoadCase(doc);
      Assert.Null(LoadHelper.getLoadCase(new AreaLoad(doc)));
      Assert.Equal(0, LoadHelper.getLoadCaseNumber(bare));
      Assert.Null(LoadHelper.getLoadNature(bare));
      Assert.Throws<ArgumentNullException>(() => LoadHelper.extractLoops(null));
    }
  }
}
