/*
 * Exercises the parameter, material, filtering and document-storage helpers against an in-memory
 * Revit document. Each test builds its own Document through newDocument and attaches elements and
 * parameters to it directly. Value changes, serialization, deletion and shared-parameter creation
 * run inside inTransaction. Reads and lookups then run outside any transaction and are checked
 * against the values just stored. The filter test runs each built filter through a
 * FilteredElementCollector and maps the hits back to wall numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using Xunit;
using Filter = BrareRio.DBUtils.Filtering.NumericComparisonType;

namespace BrareRio.Tests
{
  public class ParameterTests
  {
    /// <summary>
    /// Payload for the NOD parameter round trip; only members marked DataMember take part, which is
    /// why both Folder and Version are checked after reading back.
    /// </summary>
    [DataContract]
    public class ExportSettings
    {
      [DataMember] public string Folder;
      [DataMember] public int Version;
    }

    /// <summary>
    /// Each call builds a new Application and Document, so each test starts from a document of its
    /// own.
    /// </summary>
    static Document newDocument() { return new Document(new Autodesk.Revit.ApplicationServices.Application(), "/tmp/parameters.rvt"); }

    /// <summary>
    /// Starts a transaction, runs the action and commits; if the action throws, Commit is not
    /// reached and the exception goes on to the test.
    /// </summary>
    static void inTransaction(Document doc, Action action)
    {
      var t = new Transaction(doc, "test");
      t.Start();
      action();
      t.Commit();
    }

    [Fact]
    public void ReadParameterChecksTheStorageType()
    {
      Document doc = newDocument();
      var wall = new Wall(doc) { Category = doc.Settings.Categories[BuiltInCategory.OST_Walls] };
      wall.AddParameter(new InternalDefinition("Base", BuiltInParameter.FAMILY_BASE_LEVEL_PARAM), new ElementId(7));
      wall.AddParameter(new InternalDefinition("Count"), 3);
      wall.AddParameter(new InternalDefinition("Flag"), -1);
      wall.AddParameter(new InternalDefinition("Width"), 2.5);
      wall.AddParameter(new InternalDefinition("Mark"), "W1");
      Parameter empty = wall.AddParameter(new InternalDefinition("Empty"), "");
      // Empty is created as text and then set to a null string, so the read below must fail and
      // still hand back "" rather than null.
      inTransaction(doc, () => empty.Set((string)null));

      int i; double d; string s; bool b; ElementId id;
      Assert.True(Parameters.readParameter(wall, "Count", out i) && i == 3);
      Assert.True(Parameters.readParameter(wall, "Width", out d) && d == 2.5);
      Assert.True(Parameters.readParameter(wall, "Mark", out s) && s == "W1");
      // Flag stores -1 as an integer and is expected to read as true, so a bool read does not
      // require the value 1.
      Assert.True(Parameters.readParameter(wall, "Flag", out b) && b);
      Assert.True(Parameters.readParameter(wall, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, out id) && id.IntegerValue == 7);
      // A read must match the storage type as well as the name: text read as int fails, and so
      // does an integer read as double.
      Assert.False(Parameters.readParameter(wall, "Mark", out i));
      Assert.False(Parameters.readParameter(wall, "Count", out d));
      Assert.False(Parameters.readParameter(wall, "Empty", out s));
      Assert.Equal("", s);
      // For a missing parameter the out id is ElementId.InvalidElementId, not null.
      Assert.False(Parameters.readParameter(wall, "Missing", out id));
      Assert.Equal(ElementId.InvalidElementId, id);
      // A null element gives false instead of an exception.
      Assert.False(Parameters.readParameter((Element)null, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, out b));
      Assert.True(Parameters.hasParameter(wall, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM));
      Assert.False(Parameters.hasParameter(null, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM));
      Assert.True(Parameters.hasCategory(wall, BuiltInCategory.OST_Walls, doc));
      Assert.Same(wall.get_Parameter("Mark"), Parameters.getParameterByName(wall, "Mark"));

      // With no Level set, the level comes from the base-level parameter (id 7); once Level is
      // assigned, that level is returned instead.
      Assert.Equal(new ElementId(7), Parameters.determineElementLevel(wall));
      var level = new Level(doc);
      wall.Level = level;
      Assert.Equal(level.Id, Parameters.determineElementLevel(wall));
      // Unlike readParameter, a null element here throws ArgumentNullException.
      Assert.Throws<ArgumentNullException>(() => Parameters.determineElementLevel(null));

      string name;
      // An exact RGB triple maps to a name; (1, 2, 3) has none, so false is returned.
      Assert.True(Parameters.getColorName(255, 0, 0, out name));
      Assert.Equal("Red", name);
      Assert.False(Parameters.getColorName(1, 2, 3, out name));
    }

    [Fact]
    public void ElementMaterialIsTakenInTheDocumentedOrder()
    {
      Document doc = newDocument();
      var concrete = new Material(doc) { Name = "Concrete" };
      var steel = new Material(doc) { Name = "Steel" };
      var glass = new Material(doc) { Name = "Glass" };
      Category walls = doc.Settings.Categories[BuiltInCategory.OST_Walls];
      var type = new HostObjAttributes(doc)
      {
        CompoundStructure = new CompoundStructure(new[] {
          new CompoundStructureLayer(0.1, MaterialFunctionAssignment.Finish1, glass.Id),
          new CompoundStructureLayer(0.5, MaterialFunctionAssignment.Structure, concrete.Id) })
      };
      var wall = new Wall(doc) { Category = walls, TypeId = type.Id };
      // The glass finish layer comes first, but the layer with the Structure function decides, so
      // concrete is returned.
      Assert.Equal(concrete.Id, Parameters.readElementMaterial(wall));

      // Without a structural layer: a single own material, then a material parameter of the type,
      // then the category's material.
      type.CompoundStructure = null;
      wall.Materials.Insert(steel);
      Assert.Equal(steel.Id, Parameters.readElementMaterial(wall));
      // Once the wall has two own materials, the concrete material parameter added to the type is
      // returned.
      wall.Materials.Insert(glass);
      type.AddParameter(new InternalDefinition("Structural Material", BuiltInParameter.INVALID, ParameterType.Material, BuiltInParameterGroup.PG_MATERIALS), concrete.Id);
      Assert.Equal(concrete.Id, Parameters.readElementMaterial(wall));
      // The category material is set before the own materials are cleared; with no own material
      // left, glass comes from the category.
      walls.Material = glass;
      wall.Materials.Clear();
      Assert.Equal(glass.Id, Parameters.readElementMaterial(wall));
      // Removing the category material leaves the type's material parameter, so concrete is
      // returned again.
      walls.Material = null;
      Assert.Equal(concrete.Id, Parameters.readElementMaterial(wall));
      // A bare floor with no type, materials or category yields InvalidElementId rather than
      // throwing.
      Assert.Equal(ElementId.InvalidElementId, Parameters.readElementMaterial(new Floor(doc)));
    }

    [Fact]
    public void NodParameterAndSharedParameters()
    {
      Document doc = newDocument();
      // Before anything is stored, deserializing returns null instead of throwing.
      Assert.Null(LabUtils.DeserializeFromNODParameter<ExportSettings>(doc, LabUtils.ParamName));

      // Serializing writes to the document, so it runs in a transaction; the read afterwards must
      // give back the same field values.
      inTransaction(doc, () => LabUtils.SerializeToNODParameter(doc, LabUtils.ParamName, new ExportSettings { Folder = "/tmp/out", Version = 3 }));
      ExportSettings read = LabUtils.DeserializeFromNODParameter<ExportSettings>(doc, LabUtils.ParamName);
      Assert.Equal("/tmp/out", read.Folder);
      Assert.Equal(3, read.Version);
      // The stored value is listed among all NOD parameters and is also found as a document
      // parameter by name.
      Assert.Contains(LabUtils.GetAllNODParameters(doc).Cast<Parameter>(), p => p.Definition.Name == LabUtils.ParamName);
      Assert.True(Parameters.hasParameter(doc, LabUtils.ParamName));

      inTransaction(doc, () => LabUtils.DeleteNODParameter(doc, LabUtils.ParamName));
      Assert.Null(LabUtils.GetNODParameter(doc, LabUtils.ParamName));

      // Creating the shared parameter is expected to add its definition to the shared parameter
      // file and bind it to project information, so the document then has a Thickness parameter.
      inTransaction(doc, () => Assert.Equal(Autodesk.Revit.UI.Result.Succeeded,
        LabUtils.CreateSharedParameter(doc, "Group", "Thickness", ParameterType.Length, BuiltInCategory.OST_ProjectInformation, BuiltInParameterGroup.PG_DATA, true)));
      Assert.True(Parameters.hasParameter(doc, "Thickness"));
      DefinitionFile file = doc.Application.OpenSharedParameterFile();
      Assert.Equal("Thickness", file.Groups["Group"].Definitions["Thickness"].Name);
      // The deletion names the parameter in upper case and still removes Thickness, so this name
      // match ignores case.
      inTransaction(doc, () => LabUtils.DeleteSharedParameter(doc, "Group", "THICKNESS"));
      Assert.False(Parameters.hasParameter(doc, "Thickness"));

      // The group already exists here, so it is returned; the deletion is checked by reopening the
      // shared parameter file.
      DefinitionGroup group = LabUtils.GetOrCreateSharedParamsGroup(file, "Group");
      LabUtils.DeleteSharedParamsDefinition(group, "Thickness");
      Assert.Null(doc.Application.OpenSharedParameterFile().Groups["Group"].Definitions["Thickness"]);
      // The same kind of call, made outside a transaction and through the overload without a
      // parameter group, is expected to fail.
      Assert.Equal(Autodesk.Revit.UI.Result.Failed, LabUtils.CreateSharedParameter(doc, "Group", "Outside", ParameterType.Text, BuiltInCategory.OST_ProjectInformation, true));

      // A schema is built once in a session and looked up on later calls.
      foreach (SchemaProvider.Schema kind in new[] { SchemaProvider.Schema.NOD, SchemaProvider.Schema.Positioning })
        Assert.Same(SchemaProvider.instance().getSchema(kind), SchemaProvider.instance().getSchema(kind));
    }

    [Fact]
    public void ParameterFiltersCompareThroughTheCollector()
    {
      Document doc = newDocument();
      Category walls = doc.Settings.Categories[BuiltInCategory.OST_Walls];
      var elements = new List<Wall>();
      for (int n = 1; n <= 3; n++)
      {
        var w = new Wall(doc) { Category = walls };
        // Wall n gets Count n, Length 1.5 × n and Name "Wall n", so the values are 1/2/3,
        // 1.5/3.0/4.5 and "Wall 1" to "Wall 3".
        w.AddParameter(new InternalDefinition("Count", BuiltInParameter.LOAD_CASE_PARAM), n);
        w.AddParameter(new InternalDefinition("Length", BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT), n * 1.5);
        w.AddParameter(new InternalDefinition("Name", BuiltInParameter.SHEET_NAME), "Wall " + n);
        elements.Add(w);
      }
      // Maps each collected element back to its 1-based position in elements, so results read as
      // wall numbers in collector order.
      Func<ElementFilter, IEnumerable<int>> run = f => new FilteredElementCollector(doc).WherePasses(f).Cast<Element>().Select(e => elements.IndexOf((Wall)e) + 1);

      Assert.Equal(new[] { 1 }, run(Filtering.createParameterFilter(BuiltInParameter.LOAD_CASE_PARAM, Filter.Less, 2)));
      Assert.Equal(new[] { 1, 2 }, run(Filtering.createParameterFilter(BuiltInParameter.LOAD_CASE_PARAM, Filter.LessOrEqual, 2)));
      Assert.Equal(new[] { 2 }, run(Filtering.createParameterFilter(BuiltInParameter.LOAD_CASE_PARAM, Filter.Equal, 2)));
      Assert.Equal(new[] { 3 }, run(Filtering.createParameterFilter(BuiltInParameter.LOAD_CASE_PARAM, Filter.Greater, 2)));
      Assert.Equal(new[] { 2, 3 }, run(Filtering.createParameterFilter(BuiltInParameter.LOAD_CASE_PARAM, Filter.GreaterOrEqual, 2)));
      // 3.0 + 1e-11 still matches wall 2's 3.0 through the default tolerance; passing 0.0 as the
      // tolerance makes the same comparison find nothing.
      Assert.Equal(new[] { 2 }, run(Filtering.createParameterFilter(BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT, Filter.Equal, 3.0 + 1e-11)));
      Assert.Empty(run(Filtering.createParameterFilter(BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT, Filter.Equal, 3.0 + 1e-11, 0.0)));
      Assert.Equal(new[] { 3 }, run(Filtering.createParameterFilter(BuiltInParameter.SHEET_NAME, Filter.EndsWith, "3")));
      Assert.Equal(new[] { 1, 2, 3 }, run(Filtering.createParameterFilter(BuiltInParameter.SHEET_NAME, Filter.BeginsWith, "Wall")));
      // Lower-case "wall" finds nothing, so string rules compare case-sensitively.
      Assert.Empty(run(Filtering.createParameterFilter(BuiltInParameter.SHEET_NAME, Filter.Contains, "wall")));
      // A string-only comparison given an integer value throws ArgumentException.
      Assert.Throws<ArgumentException>(() => Filtering.createParameterFilter(BuiltInParameter.LOAD_CASE_PARAM, Filter.Contains, 1));

      // Numeric comparisons have display names and parse back from them; BeginsWith and unknown
      // names throw.
      Assert.Equal("Less or Equal to", Filtering.comparisonTypeToString(Filter.LessOrEqual));
      Assert.Equal(Filter.GreaterOrEqual, Filtering.stringToComparisonType("Greater or Equal to"));
      Assert.Throws<ArgumentException>(() => Filtering.comparisonTypeToString(Filter.BeginsWith));
      Assert.Throws<ArgumentException>(() => Filtering.stringToComparisonType("Kleiner als"));
    }

    [Fact]
    public void ElementsOfClassCategoryAndView()
    {
      Document doc = newDocument();
      Category lines = doc.Settings.Categories[BuiltInCategory.OST_Lines];
      var plane = new SketchPlane(doc);
      var curve = new ModelCurve(doc) { Category = lines };
      var line = new ModelLine(doc) { Category = lines };
      var view = new View3D(doc);
      // Only the curve and the sketch plane are shown in the view, so the model line stays out of
      // the active-view query.
      view.ShownElements.Add(curve.Id);
      view.ShownElements.Add(plane.Id);
      doc.ActiveView = view;

      // With true, subclasses count, so the ModelLine comes back along with the ModelCurve; with
      // false only the exact ModelCurve remains.
      Assert.Equal(new Element[] { curve, line }, Filtering.getElementsOfClassAndCategory(typeof(ModelCurve), BuiltInCategory.OST_Lines, doc, true));
      Assert.Equal(new Element[] { curve }, Filtering.getElementsOfClassAndCategory(typeof(ModelCurve), BuiltInCategory.OST_Lines, doc, false));
      Assert.Equal(new Element[] { line }, Filtering.getElementsOfClassAndCategory(typeof(ModelLine), BuiltInCategory.OST_Lines, doc, true));
      // The plane comes before the curve, although the curve was added to the view first.
      Assert.Equal(new Element[] { plane, curve }, Filtering.getElementsInActiveView(doc).Cast<Element>());

      // The filter accepts a ModelCurve subclass such as ModelLine, rejects a sketch plane and
      // rejects the reference it is given.
      var filter = new SelectionFilterByClass<ModelCurve>();
      Assert.True(filter.AllowElement(line));
      Assert.False(filter.AllowElement(plane));
      Assert.False(filter.AllowReference(new Reference(line), null));
    }
  }
}
