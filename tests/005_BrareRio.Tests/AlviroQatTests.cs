/*
 * Runs the ALVIROX_QAT update against temporary CUIX files, feeding the file name through standard
 * input as if it were typed at the prompt and capturing what is written to the console. The tests
 * check the resulting Quick Access Toolbar split buttons and menu macros by loading each file
 * again with CustomizationSection. They also check that the ACAD support folder enables the
 * project settings entry, that an empty answer is only logged, and that a missing macro group is
 * reported on the command line.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Customization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareRio.Tests
{
    public class AlviroQatTests
    {
        // Workspaces A and B share QAT_1, which holds an old BrareRio split button; the macro group
        // holds an old website macro.
        const string Cuix = @"<Customization>
  <MenuGroup Name='ACAD'>
    <MacroGroup Name='ACAD'>
      <MenuMacro ElementID='ID_BRARERIO_WEBSITE'><macro Name='old' /></MenuMacro>
    </MacroGroup>
    <QuickAccessToolbar ElementID='QAT_1'><RibbonSplitButton Text='BrareRio' /></QuickAccessToolbar>
    <QuickAccessToolbar ElementID='QAT_2' />
  </MenuGroup>
  <Workspace Name='A'><WorkspaceQuickAccessToolbar ToolbarId='QAT_1' /></Workspace>
  <Workspace Name='B'><WorkspaceQuickAccessToolbar ToolbarId='QAT_1' /></Workspace>
  <Workspace Name='C'><WorkspaceQuickAccessToolbar ToolbarId='QAT_2' /></Workspace>
</Customization>";

        /// <summary>
        /// The expected split button entries in order; "-" stands for every item that is not a
        /// command button, as SplitButtonItems maps them.
        /// </summary>
        static readonly string[] Buttons = { "ID_BRARERIO_WEBSITE", "ID_BRARERIO_DIAGNOSIS", "ID_BRARERIO_HOTLINE_WIZARD",
            "ID_BRARERIO_FAQ", "ID_BRARERIO_INFOPORTAL", "-", "ID_BRARERIO_SETTINGS_USER", "-",
            "ID_BRARERIO_MANUALS", "ID_BRARERIO_LOGFILES" };

        /// <summary>
        /// Runs ALVIROX_QAT with the answer on standard input and the support folder supportPath,
        /// and returns what it wrote to the command line.
        /// </summary>
        static string Run(string answer, string supportPath = null)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // A null supportPath removes ACAD, so no support folder is searched.
            Environment.SetEnvironmentVariable("ACAD", supportPath);
            // The trailing newline ends the answer line that the command reads.
            Console.SetIn(new StringReader(answer + "\n"));
            Console.SetOut(output);
            try
            {
                new alviro_qat().updateQuickAccessToolbar();
            }
            finally
            {
                // Console output and ACAD are restored even when the command throws, so later
                // tests start from the same state.
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("ACAD", null);
            }
            return output.ToString();
        }

        /// <summary>
        /// Writes the file under a name that holds a space, as names typed at the prompt may.
        /// </summary>
        static string WriteCuix(string xml)
        {
            string file = Path.Combine(Path.GetTempPath(), "qat " + Guid.NewGuid().ToString("N") + ".cuix");
            File.WriteAllText(file, xml);
            return file;
        }

        static string[] SplitButtonItems(CustomizationSection cs, string qatId)
        {
            // Assert.Single makes sure the old BrareRio split button was replaced rather than
            // joined by a second one.
            var split = (RibbonSplitButton)Assert.Single(cs.getQuickAccessToolbar(qatId).RibbonItems);
            Assert.Equal("BrareRio", split.Text);
            return split.Items.Select(i => i is RibbonCommandButton b ? b.MacroID : "-").ToArray();
        }

        [Fact]
        public void UpdateQuickAccessToolbar_RebuildsSplitButtonOncePerToolbar()
        {
            string file = WriteCuix(Cuix);
            // QAT_1 is used by workspaces A and B, yet it is expected to hold one split button,
            // like QAT_2, which had none.
            Run(file);

            var cs = new CustomizationSection(file);
            Assert.Equal(Buttons, SplitButtonItems(cs, "QAT_1"));
            Assert.Equal(Buttons, SplitButtonItems(cs, "QAT_2"));
            var macros = cs.MenuGroup.MacroGroups[0].MenuMacros;
            // The existing website macro is renamed, while the diagnosis, manuals and log files
            // macros are expected exactly once each.
            Assert.Equal("BrareRio Homepage", macros.Single(m => m.ElementID == "ID_BRARERIO_WEBSITE").macro.Name);
            Assert.Single(macros, m => m.ElementID == "ID_BRARERIO_DIAGNOSIS");
            Assert.Single(macros, m => m.ElementID == "ID_BRARERIO_MANUALS");
            Assert.Single(macros, m => m.ElementID == "ID_BRARERIO_LOGFILES");
        }

        [Fact]
        public void UpdateQuickAccessToolbar_AddsProjectOptionsWhenSofiplusIsFound()
        {
            string support = Path.Combine(Path.GetTempPath(), "acad_support_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(support);
            // A sofiplus-x.htm file in the folder named by ACAD is what turns on the project
            // settings entry.
            File.WriteAllText(Path.Combine(support, "sofiplus-x.htm"), "");
            string file = WriteCuix(Cuix);
            Run(file, support);

            var cs = new CustomizationSection(file);
            string[] items = SplitButtonItems(cs, "QAT_2");
            // The project settings entry follows the first seven entries (up to user settings) and
            // comes before the second separator.
            Assert.Equal(Buttons.Take(7).Concat(new[] { "ID_BRARERIO_SETTINGS_PROJECT" }).Concat(Buttons.Skip(7)), items);
            Assert.Single(cs.MenuGroup.MacroGroups[0].MenuMacros, m => m.ElementID == "ID_BRARERIO_SETTINGS_PROJECT");
        }

        [Fact]
        public void UpdateQuickAccessToolbar_EmptyAnswerDoesNothing()
        {
            Run("");
            // With no file name the command only logs; the log file lies in the folder named by
            // TEMP and ends with the message and a blank line.
            string log = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "alvirox.log"));
            Assert.EndsWith("[alvirox_qat] Nothing to do.\n\n", log);
        }

        [Fact]
        public void UpdateQuickAccessToolbar_WithoutMacroGroupShowsErrorOnCommandLine()
        {
            // Renaming every MacroGroup tag leaves the file with no macro group; the error is
            // expected in the console output, and Run returns normally.
            string output = Run(WriteCuix(Cuix.Replace("MacroGroup", "Unknown")));
            Assert.Contains("ERROR: Error while updating Quick Access Toolbar", output);
        }
    }
}
