/*
 * Covers family documents, edge picking, dialogs and small utility classes. FamilyDocumentManager
 * opens a family as a document of its own. Static queues then load queued family documents into a
 * project and later close them, so queueing, loading and closing have to happen in that order.
 * Edge picks are fed through the selection's queue of pending picks, and dialogs are answered with
 * Modal.Answer. The last test checks unit conversions, tolerance comparisons and name mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Utils;
using Xunit;

namespace BrareRio.Tests
{
  public class FamilyAndUiTests
  {
    /// <summary>
    /// An empty folder path and the name "UiPlugin", which each dialog caption is expected to start
    /// with.
    /// </summary>
    class Plugin : ApplicationPlugin
    {
      public Plugin() : base(new AddInId(Guid.NewGuid()), "", "UiPlugin") { }
    }

    [Fact]
    public void FamilyDocumentsAreEditedLoadedAndClosedThroughTheQueues()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var project = new Document(app, "/tmp/project.rvt");
      var column = new Family(project) { Name = "Column" };
      var manager = new FamilyDocumentManager();

      // editFamily returns a family document titled after the family; in-place and non-editable
      // families give null, and a null project throws.
      Document famDoc = manager.editFamily(project, column);
      Assert.True(famDoc.IsFamilyDocument);
      Assert.Equal("Column", famDoc.Title);
      Assert.Null(manager.editFamily(project, new Family(project) { IsInPlace = true }));
      Assert.Null(manager.editFamily(project, new Family(project) { IsEditable = false }));
      Assert.Throws<ArgumentNullException>(() => manager.editFamily(null, column));

      // Queued documents are loaded only by loadQueuedDocuments and closed only by
      // closeQueuedDocuments, and both of these are static.
      FamilyDocumentManager.queueForLoad(famDoc);
      FamilyDocumentManager.queueForLoad(new Document(app, "", true) { Title = "Beam" });
      FamilyDocumentManager.loadQueuedDocuments(project);
      var families = new FilteredElementCollector(project).OfClass(typeof(Family)).Cast<Family>().ToList();
      // Loading the Column document adds no second Column family; Beam, which the project did not
      // have, is appended after the two unnamed families created for the null checks.
      Assert.Equal(new[] { "Column", "", "", "Beam" }, families.Select(f => f.Name));
      // For a family document, loadFamily returns the project's existing family; for a document
      // that is not a family document it returns null.
      Assert.Same(column, manager.loadFamily(project, famDoc));
      Assert.Null(manager.loadFamily(project, project));

      Assert.Contains(famDoc, app.Documents.Cast<Document>());
      // The family document stays open until the close queue is flushed.
      FamilyDocumentManager.closeQueuedDocuments();
      Assert.DoesNotContain(famDoc, app.Documents.Cast<Document>());
    }

    /// <summary>
    /// An x by y rectangle in the XY plane with one corner at the origin, closed by joining index 3
    /// back to 0 and extruded z upwards.
    /// </summary>
    static Solid box(double x, double y, double z)
    {
      var create = new Autodesk.Revit.Creation.Application();
      XYZ[] p = { XYZ.Zero, new XYZ(x, 0, 0), new XYZ(x, y, 0), new XYZ(0, y, 0) };
      var loop = new CurveLoop();
      for (int i = 0; i < 4; i++) loop.Append(create.NewLine(p[i], p[(i + 1) % 4], true));
      return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, z);
    }

    [Fact]
    public void PickedEdgesGiveTheirDirectionInModelSpace()
    {
      var doc = new Document(new Autodesk.Revit.ApplicationServices.Application(), "/tmp/picks.rvt");
      var uiDoc = new UIDocument(doc);
      var wall = new Wall(doc) { Geometry = new GeometryElement(new GeometryObject[] { box(4, 1, 3) }) };
      Solid symbol = box(2, 1, 1);
      var turn = Transform.get_Rotation(XYZ.Zero, XYZ.BasisZ, System.Math.PI / 2);
      var column = new FamilyInstance(doc) { Geometry = new GeometryElement(new GeometryObject[] { new GeometryInstance(new GeometryElement(new GeometryObject[] { symbol }), turn) }) };
      // Takes the first edge running along +X, from the wall's solid here and from the symbol
      // solid below.
      Edge wallEdge = ((Solid)wall.Geometry.Objects[0]).Edges.Cast<Edge>().First(e => ((Line)e.AsCurve()).Direction.IsAlmostEqualTo(XYZ.BasisX));
      Edge symbolEdge = symbol.Edges.Cast<Edge>().First(e => ((Line)e.AsCurve()).Direction.IsAlmostEqualTo(XYZ.BasisX));

      // pickEdge passes over the pick of the whole wall and returns the edge; once the queue is
      // empty it returns null.
      uiDoc.Selection.QueuedPicks.Enqueue(new Reference(wall));
      uiDoc.Selection.QueuedPicks.Enqueue(wallEdge.Reference);
      Assert.Same(wallEdge, PickHelper.pickEdge(uiDoc));
      Assert.Null(PickHelper.pickEdge(uiDoc));

      uiDoc.Selection.QueuedPicks.Enqueue(wallEdge.Reference);
      Assert.True(PickHelper.pickDirectionByEdge(uiDoc).IsAlmostEqualTo(XYZ.BasisX));
      // The symbol edge runs along X in the family, but the instance is turned a quarter turn
      // about Z, so its direction comes out along Y in the model.
      uiDoc.Selection.QueuedPicks.Enqueue(symbolEdge.Reference);
      Assert.True(PickHelper.pickDirectionByEdge(uiDoc).IsAlmostEqualTo(XYZ.BasisY));
      Assert.Null(PickHelper.pickDirectionByEdge(uiDoc));
    }

    [Fact]
    public void DialogsAndPluginMessagesAnswerAsTheUserDoes()
    {
      string chosen = "";
      // One dialog is shown, and OK returns the folder without its trailing slash.
      Assert.Single(Modal.Answer(DialogResult.OK, () => chosen = UI.Dialogs.selectPath("Pick a folder", "/tmp/")));
      Assert.Equal("/tmp", chosen);
      // Cancel returns null, replacing the empty string held before.
      Modal.Answer(DialogResult.Cancel, () => chosen = UI.Dialogs.selectPath("Pick a folder"));
      Assert.Null(chosen);

      var ui = new Plugin().UI;
      bool yes = false, no = true;
      // A single Yes answers all six dialogs. Errors and warnings get a default title after the
      // plugin name, a given title replaces that default, and info messages and questions without
      // a title carry the name alone.
      var captions = Modal.Answer(DialogResult.Yes, () =>
      {
        ui.showError("e"); ui.showError("e", "Oops"); ui.showWarning("w"); ui.showInfo("i"); ui.showInfo("i", "Note");
        yes = ui.yesno("sure?");
      });
      Modal.Answer(DialogResult.No, () => no = ui.yesno("sure?", "Ask"));
      Assert.Equal(new[] { "UiPlugin: Error", "UiPlugin: Oops", "UiPlugin: Warning", "UiPlugin", "UiPlugin: Note", "UiPlugin" }, captions);
      Assert.True(yes);
      Assert.False(no);
    }

    [Fact]
    public void UnitsTolerancesAndMappings()
    {
      // A foot is exactly 0.3048 m, so 1000 mm is 1/0.3048 ft.
      Assert.Equal(0.3048, Units.ft2m(1.0), 12);
      Assert.Equal(1 / 0.3048, Units.mm2ft(1000.0), 12);
      Assert.Equal(304.8, Units.ft2mm(1.0), 9);
      Assert.True(Units.pt2m(new XYZ(1, 2, 10)).IsAlmostEqualTo(new XYZ(0.3048, 0.6096, 3.048)));

      // The tolerance of isEqual lies between 1e-12 and 1e-10; two values within it are neither
      // less nor greater than each other, but are both less-or-equal and greater-or-equal.
      Assert.True(Utils.Math.isEqual(1.0, 1.0 + 1e-12));
      Assert.False(Utils.Math.isEqual(1.0, 1.0 + 1e-10));
      Assert.True(Utils.Math.isLessOrEqual(1.0, 1.0 + 1e-12) && !Utils.Math.isLess(1.0, 1.0 + 1e-12));
      Assert.True(Utils.Math.isGreaterOrEqual(1.0, 1.0 + 1e-12) && !Utils.Math.isGreater(1.0, 1.0 + 1e-12));
      Assert.True(Utils.Math.isLess(1, 2) && Utils.Math.isGreater(2, 1) && Utils.Math.isZero(1e-12));
      // isAlmostEqualTo takes its own tolerance: 1.0 and 1.05 differ by less than 0.1.
      Assert.True(Utils.Math.isAlmostEqualTo(1.0, 1.05, 0.1));

      // getMapped looks up a name in a named table; the lowercase "dead" is not found, and a
      // missing table or name gives null unless a default is passed.
      var maps = new Mappings();
      Assert.Equal("G", maps.getMapped("nature2brarerio", "Eigengewicht"));
      Assert.Equal("S", maps.getMapped("nature2brarerio", "Neige", "?"));
      Assert.Null(maps.getMapped("nature2brarerio", "dead"));
      Assert.Null(maps.getMapped("unknown", "Dead"));
      Assert.Equal("?", maps.getMapped("unknown", "Dead", "?"));
    }
  }
}
