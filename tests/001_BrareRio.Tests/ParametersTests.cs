/*
 * Checks the library's unit conversions, tolerance comparisons and key mappings, then its
 * parameter readers on a wall that carries built-in, named and shared parameters. The shared
 * parameter is written to a shared parameter file under the GUID the library keys to Level. It is
 * then bound to walls inside a transaction and given a value, after which the readers find it both
 * by key and by name.
 */
extern alias lib001;
using System;
using System.IO;
using Autodesk.Revit.DB;
using lib001::BrareRio;
using lib001::BrareRio.DBUtils;
using lib001::BrareRio.Utils;
using Xunit;
using Math = lib001::BrareRio.Utils.Math;

namespace Lib001Tests
{
  public class ParametersTests
  {
    [Fact]
    public void UnitsTolerancesAndMappings()
    {
      // Feet to metres multiplies by 0.3048: 10 ft is 3.048 m, and 1 ft is 304.8 mm.
      Assert.Equal(3.048, Units.ft2m(10), 12);
      Assert.Equal(10, Units.m2ft(3.048), 12);
      Assert.Equal(304.8, Units.ft2mm(1), 12);
      Assert.Equal(1, Units.mm2ft(304.8), 12);
      Assert.True(new XYZ(0.3048, 0.6096, 0.9144).IsAlmostEqualTo(Units.pt2m(new XYZ(1, 2, 3))));
      Assert.Equal(180, Units.rad2deg(System.Math.PI), 12);
      Assert.Equal(System.Math.PI / 2, Units.deg2rad(90), 12);

      // A difference of 1e-12 lies inside the comparison tolerance, so the equal, zero and
      // or-equal checks hold while the strict ones fail.
      double near1 = 1 + 1e-12;
      Assert.True(Math.isEqual(1, near1) && Math.isZero(1e-12) && Math.isLessOrEqual(near1, 1) && Math.isGreaterOrEqual(1, near1));
      Assert.False(Math.isLess(1, near1) || Math.isGreater(near1, 1));
      // A difference of 0.001 is outside the default tolerance but inside the 0.01 passed
      // explicitly.
      Assert.True(Math.isLess(1, 1.001) && Math.isGreater(1.001, 1) && Math.isAlmostEqualTo(1, 1.001, 0.01));
      Assert.True(Math.IsNumeric("1.5") && Math.IsNumeric(42));
      Assert.False(Math.IsNumeric("abc") || Math.IsNumeric(null));

      var mappings = new Mappings();
      Assert.Equal("S", mappings.getMapped("nature2brarerio", "Schnee"));
      // An unknown key or table gives null; the third argument replaces only a missing mapping, as
      // the Eigengewicht case shows.
      Assert.Null(mappings.getMapped("nature2brarerio", "Unknown"));
      Assert.Null(mappings.getMapped("unknown", "Dead"));
      Assert.Equal("?", mappings.getMapped("nature2brarerio", "Unknown", "?"));
      Assert.Equal("G", mappings.getMapped("nature2brarerio", "Eigengewicht", "?"));
    }

    [Fact]
    public void ReadingParametersByIdNameAndSharedParameter()
    {
      var doc = new Document(Host.App, "/tmp/parameters.rvt");
      var level = new Level(doc);
      var wall = new Wall(doc) { Category = doc.Settings.Categories[BuiltInCategory.OST_Walls] };
      wall.AddParameter(new InternalDefinition("Level", BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM), level.Id);
      wall.AddParameter(new InternalDefinition("Count"), 3);
      wall.AddParameter(new InternalDefinition("Width"), 0.25);
      wall.AddParameter(new InternalDefinition("Mark"), "W-1");

      int i; double d; string s; bool b; ElementId id;
      Assert.True(Parameters.readParameter(wall, BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM, out id) && id == level.Id);
      Assert.True(Parameters.readParameter(wall, "Count", out i) && i == 3);
      // The integer 3 also reads as true into a bool output.
      Assert.True(Parameters.readParameter(wall, "Count", out b) && b);
      Assert.True(Parameters.readParameter(wall, "Width", out d) && d == 0.25);
      Assert.True(Parameters.readParameter(wall, "Mark", out s) && s == "W-1");
      // A text value does not read as a double, and a missing parameter or a null element gives
      // false rather than throwing.
      Assert.False(Parameters.readParameter(wall, "Mark", out d));
      Assert.False(Parameters.readParameter(wall, "Missing", out s));
      Assert.False(Parameters.readParameter(null, "Count", out i));
      Assert.True(Parameters.hasParameter(wall, BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM));
      Assert.True(Parameters.hasCategory(wall, BuiltInCategory.OST_Walls, doc));

      // A level comes from the element's Level first, else from its schedule level parameter.
      Assert.Equal(level.Id, Parameters.determineElementLevel(wall));
      var other = new Level(doc);
      wall.Level = other;
      Assert.Equal(other.Id, Parameters.determineElementLevel(wall));
      Assert.Throws<ArgumentNullException>(() => Parameters.determineElementLevel(null));

      // The project's shared parameter, defined in a shared parameter file under its key's GUID.
      Guid guid = SharedParameter.getParameterGUID(SharedParameter.Parameter.Level);
      string file = Path.GetTempFileName();
      // The file holds tab-separated group and parameter lines; the PARAM GUID is the one keyed to
      // Level, so the library's lookup by key can match this definition.
      File.WriteAllLines(file, new[] { "GROUP\t1\tBrareRio", "PARAM\t" + guid + "\tBrareRio_Level\tText\t1\t1" });
      Host.App.SharedParametersFilename = file;
      Definition def = Host.App.OpenSharedParameterFile().Groups["BrareRio"].Definitions["BrareRio_Level"];
      // The file is deleted after opening, and the definition already obtained from it is still
      // used for the binding below.
      File.Delete(file);
      using (var t = new Transaction(doc, "bind"))
      {
        t.Start();
        var categories = new CategorySet();
        categories.Insert(wall.Category);
        // Binding the definition to the wall's category attaches the parameter to the wall, so
        // get_Parameter can find it and set its value.
        doc.ParameterBindings.Insert(def, new InstanceBinding(categories));
        wall.get_Parameter(def).Set("EG");
        t.Commit();
      }
      Assert.True(Parameters.hasParameter(doc, SharedParameter.Parameter.Level));
      // PrimaryGroup has a key but was never bound, so it is absent.
      Assert.False(Parameters.hasParameter(doc, SharedParameter.Parameter.PrimaryGroup));
      Assert.True(Parameters.hasParameter(doc, "BrareRio_Level"));
      Assert.True(Parameters.readParameter(wall, SharedParameter.Parameter.Level, out s) && s == "EG");
      // The parameter is Text, so reading it as an int fails; ElementName is not bound to the wall
      // at all.
      Assert.False(Parameters.readParameter(wall, SharedParameter.Parameter.Level, out i));
      Assert.False(Parameters.readParameter(wall, SharedParameter.Parameter.ElementName, out s));

      Assert.True(Parameters.getColorName(255, 0, 0, out s) && s == "Red");
      // Only known colour triples have a name; 1, 2, 3 gives false.
      Assert.False(Parameters.getColorName(1, 2, 3, out s));
    }
  }
}
