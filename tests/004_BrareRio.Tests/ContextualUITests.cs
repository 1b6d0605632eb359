/*
 * Tests the ContextualUI predicates that decide whether a contextual ribbon tab is shown for the
 * current selection. Each test builds a selection from objects that Select first adds to the
 * active drawing's database. Objects with a subtype carry it as a 16-bit integer in XData under
 * the SOFIBEM application name. Each predicate is expected to return false for an empty selection.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareRio.Tests
{
    public class ContextualUITests
    {
        /// <summary>
        /// A selection with no objects; each predicate below is expected to hide its tab for it.
        /// </summary>
        static readonly Selection Empty = new Selection();

        /// <summary>
        /// Adds the objects to the active drawing and selects them.
        /// </summary>
        static Selection Select(params DBObject[] objects)
        {
            // Objects must belong to the active drawing; objects added to another database are
            // skipped by ShowMyTab.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            return new Selection(objects.Select(db.Add).ToArray());
        }

        /// <summary>
        /// The XData lists the registered application name first, then the subtype value that the
        /// dimension predicates read.
        /// </summary>
        static DBObject WithSubtype(string rxClassName, short subtype)
        {
            return new DBObject(rxClassName)
            {
                XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "SOFIBEM"),
                    new TypedValue((int)DxfCode.ExtendedDataInteger16, subtype))
            };
        }

        [Fact]
        public void ShowMyTab_NeedsEveryObjectOfTheClass()
        {
            // Two lines show the line tab, while a line together with a circle hides it.
            Assert.True(ContextualUI.ShowMyTab(Select(new DBObject("AcDbLine"), new DBObject("AcDbLine")), "AcDbLine"));
            Assert.False(ContextualUI.ShowMyTab(Select(new DBObject("AcDbLine"), new DBObject("AcDbCircle")), "AcDbLine"));
            Assert.False(ContextualUI.ShowMyTab(Empty, "AcDbLine"));
            // An object of another drawing is skipped.
            Assert.True(ContextualUI.ShowMyTab(new Selection(new Database().Add(new DBObject("AcDbCircle"))), "AcDbLine"));
            // A selection of the wrong type ends in the exception handler, which hides the tab.
            Assert.False(ContextualUI.ShowMyTab("not a selection", "AcDbLine"));
        }

        [Fact]
        public void ShowMyTab3PointAngularDimension_NeedsArcSubtype()
        {
            const string cls = "AcDb3PointAngularDimension";
            // Subtype 2 shows the Arc tab. Subtype 3 alone does not, but 3 together with 34 does.
            Assert.True(ContextualUI.ShowMyTab3PointAngularDimension(Select(WithSubtype(cls, 2)), "Arc"));
            Assert.True(ContextualUI.ShowMyTab3PointAngularDimension(Select(WithSubtype(cls, 3), WithSubtype(cls, 34)), "Arc"));
            Assert.False(ContextualUI.ShowMyTab3PointAngularDimension(Select(WithSubtype(cls, 3)), "Arc"));
            // Without XData there is no subtype, so the Arc tab stays hidden.
            Assert.False(ContextualUI.ShowMyTab3PointAngularDimension(Select(new DBObject(cls)), "Arc"));
            // The same arc object hides the tab when the tab name is Line.
            Assert.False(ContextualUI.ShowMyTab3PointAngularDimension(Select(WithSubtype(cls, 2)), "Line"));
            // One object of another class hides the tab even next to an arc dimension.
            Assert.False(ContextualUI.ShowMyTab3PointAngularDimension(Select(new DBObject("AcDbLine"), WithSubtype(cls, 2)), "Arc"));
            Assert.False(ContextualUI.ShowMyTab3PointAngularDimension(Empty, "Arc"));
        }

        [Fact]
        public void ShowMyTabAcDbAlignedDimension_SubtypeChoosesAlignedOrSlanted()
        {
            const string cls = "AcDbAlignedDimension";
            // An aligned dimension without XData, or with subtype -5, counts as Aligned. Subtype 0
            // switches it to Slanted and hides Aligned.
            Assert.True(ContextualUI.ShowMyTabAcDbAlignedDimension(Select(new DBObject(cls)), "Aligned"));
            Assert.True(ContextualUI.ShowMyTabAcDbAlignedDimension(Select(WithSubtype(cls, -5)), "Aligned"));
            Assert.False(ContextualUI.ShowMyTabAcDbAlignedDimension(Select(new DBObject(cls)), "Slanted"));
            Assert.True(ContextualUI.ShowMyTabAcDbAlignedDimension(Select(WithSubtype(cls, 0)), "Slanted"));
            Assert.False(ContextualUI.ShowMyTabAcDbAlignedDimension(Select(WithSubtype(cls, 0)), "Aligned"));
            // Another dimension class never shows the aligned tabs.
            Assert.False(ContextualUI.ShowMyTabAcDbAlignedDimension(Select(new DBObject("AcDbRotatedDimension")), "Aligned"));
            Assert.False(ContextualUI.ShowMyTabAcDbAlignedDimension(Empty, "Aligned"));
        }

        [Fact]
        public void ShowMyTabBlock_MatchesNamePrefixIgnoringCase()
        {
            // "plko-A1" matches the PLKO prefix for TitleBlock despite the lower case.
            Assert.True(ContextualUI.ShowMyTabBlock(Select(new BlockReference("plko-A1")), "TitleBlock"));
            // DOOR and BSTOFF-C25 selected together still show MaterialBlock.
            Assert.True(ContextualUI.ShowMyTabBlock(Select(new BlockReference("DOOR"), new BlockReference("BSTOFF-C25")), "MaterialBlock"));
            Assert.False(ContextualUI.ShowMyTabBlock(Select(new BlockReference("PLKO-A1")), "MaterialBlock"));
            // The name must start with the prefix; containing it is not enough.
            Assert.False(ContextualUI.ShowMyTabBlock(Select(new BlockReference("XPLKO-A1")), "TitleBlock"));
            // A non-block object in the selection hides the tab even beside a matching block.
            Assert.False(ContextualUI.ShowMyTabBlock(Select(new DBObject("AcDbLine"), new BlockReference("PLKO-A1")), "TitleBlock"));
            Assert.False(ContextualUI.ShowMyTabBlock(Empty, "TitleBlock"));
        }
    }
}
