/*
 * Checks the XML writers and registry lookups of MainData against in-memory Revit objects and
 * temporary registry keys. The XML tests run the writer methods inside the write helper and
 * compare the whole output as one string. The registry test adds keys with Registries and relies
 * on disposing them to remove the keys again, so the lookups return empty strings before and
 * after.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Autodesk.Revit.DB;
using BrareRio.BIMTools.Export2SOFiCAD;
using Xunit;

namespace BrareRio.Tests
{
  public class MainDataTests
  {
    /// <summary>
    /// Wraps the body's output in a root element r so that several sibling elements form one
    /// document. The text is read after the root closes, so each expected string starts with
    /// &lt;r&gt; and ends with &lt;/r&gt;, with no whitespace between elements.
    /// </summary>
    static string write(Action<XmlTextWriter> body)
    {
      var text = new StringWriter();
      var w = new XmlTextWriter(text);
      w.WriteStartElement("r");
      body(w);
      w.WriteEndElement();
      return text.ToString();
    }

    [Fact]
    public void ParametersAreWrittenByStorageTypeWithoutTheMarked()
    {
      var doc = new Document(new Autodesk.Revit.ApplicationServices.Application(), "/tmp/p.rvt");
      var level = new Level(doc) { Name = "Level 1" };
      var e = new Element(doc);
      // YesNo parameters are expected as False and True, while the plain int 7 stays 7.
      e.AddParameter(new InternalDefinition("Shown", BuiltInParameter.INVALID, ParameterType.YesNo), false);
      e.AddParameter(new InternalDefinition("Printed", BuiltInParameter.INVALID, ParameterType.YesNo), true);
      e.AddParameter(new InternalDefinition("Count"), 7);
      // A valid element id is expected as the name of the element it points to ("Level 1"), and
      // the invalid id as -1.
      e.AddParameter(new InternalDefinition("Level"), level.Id);
      e.AddParameter(new InternalDefinition("None"), ElementId.InvalidElementId);
      e.AddParameter(new InternalDefinition("Length"), 2.5);
      // Only the name in exactly this case is left out; the all-lowercase name further down is
      // still written, so the marked name is compared case-sensitively.
      e.AddParameter(new InternalDefinition("BrareRio_NOD_Key"), "hidden");
      e.AddParameter(new InternalDefinition("brarerio_nod_key"), "shown");

      string xml = write(w => MainData.ScanAndExportParameters(e, doc, w));

      // The parameters are expected in the order they were added, each as a Parameter element with
      // Name and Value.
      Assert.Equal("<r><Parameter><Name>Shown</Name><Value>False</Value></Parameter><Parameter><Name>Printed</Name><Value>True</Value></Parameter>"
        + "<Parameter><Name>Count</Name><Value>7</Value></Parameter><Parameter><Name>Level</Name><Value>Level 1</Value></Parameter>"
        + "<Parameter><Name>None</Name><Value>-1</Value></Parameter><Parameter><Name>Length</Name><Value>2.5</Value></Parameter>"
        + "<Parameter><Name>brarerio_nod_key</Name><Value>shown</Value></Parameter></r>", xml);
    }

    [Fact]
    public void PointsGoOutInTheChosenUnitFromFeet()
    {
      // Two decimal digits with a dot give, for example, "3.05" for 3.048, whatever the machine's
      // culture.
      var nfi = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberDecimalDigits = 2 };
      string xml = write(w =>
      {
        // The XYZ overload writes only X and Y and, with no unit given, metres: 10 ft × 0.3048 =
        // 3.048 gives "3.05", -1 ft gives "-0.30", and Z = 7 is dropped.
        MainData.Export2DPoint("m", new XYZ(10, -1, 7), w, nfi);
        // 2 ft and 0.5 ft in millimetres are 609.6 and 152.4. Further down, 1 ft becomes 30.48 cm
        // and 12 in, stays 1 under feet-and-inches, becomes 0.30 under metres-and-centimetres, and
        // stays 1.00 under an undefined unit.
        MainData.Export2DPoint("mm", new UV(2, 0.5), w, nfi, DisplayUnitType.DUT_MILLIMETERS);
        MainData.Export2DPoint("cm", new UV(1, 0), w, nfi, DisplayUnitType.DUT_CENTIMETERS);
        MainData.Export2DPoint("in", new UV(1, 0), w, nfi, DisplayUnitType.DUT_FRACTIONAL_INCHES);
        MainData.Export2DPoint("ft", new UV(1, 0), w, nfi, DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
        MainData.Export2DPoint("mcm", new UV(1, 0), w, nfi, DisplayUnitType.DUT_METERS_CENTIMETERS);
        MainData.Export2DPoint("other", new UV(1, 0), w, nfi, DisplayUnitType.DUT_UNDEFINED);
      });

      Assert.Equal("<r><m><X>3.05</X><Y>-0.30</Y></m><mm><X>609.60</X><Y>152.40</Y></mm><cm><X>30.48</X><Y>0.00</Y></cm>"
        + "<in><X>12.00</X><Y>0.00</Y></in><ft><X>1.00</X><Y>0.00</Y></ft><mcm><X>0.30</X><Y>0.00</Y></mcm><other><X>1.00</X><Y>0.00</Y></other></r>", xml);
    }

    [Fact]
    public void FoldersComeFromTheRegistryOrAreEmpty()
    {
      // With no keys present, both folder lookups return "" rather than throwing.
      Assert.Equal("", MainData.DefaultTemplateFolder());
      Assert.Equal("", MainData.DefaultHelpFileFolder());
      using (Registries.AutoCADTemplatePath("/tmp/templates"))
      {
        Assert.Equal("/tmp/templates", MainData.DefaultTemplateFolder());
        // With two releases, the main key's CurVer names the current one.
        var main = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\AutoCAD", true);
        // A second release key makes the lookup empty again until the AutoCAD key's own CurVer
        // names R18.2.
        main.CreateSubKey("R17.0").Close();
        Assert.Equal("", MainData.DefaultTemplateFolder());
        main.SetValue("CurVer", "R18.2");
        Assert.Equal("/tmp/templates", MainData.DefaultTemplateFolder());
        main.Close();
      }
      using (Registries.SOFiCADPath("SOFiCAD182x64.ARX", "/opt/x64"))
      {
        Assert.Equal("/opt/x64", MainData.DefaultHelpFileFolder());
        // When the 32-bit and 64-bit App Paths entries both exist, the 32-bit entry's Path is
        // returned.
        using (Registries.SOFiCADPath("SOFiCAD182.ARX", "/opt/x86"))
          Assert.Equal("/opt/x86", MainData.DefaultHelpFileFolder());
      }
    }
  }
}
