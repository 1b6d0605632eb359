/*
 * Drives the alviro CUIX commands end to end. Each test writes sample customization XML to a new
 * temp folder, feeds the prompt answers through standard input and reads the result back with
 * CustomizationSection. Run swaps the process-wide console streams for each call, which is why the
 * assembly turns off parallel test runs. The tests check which tabs, toolbars and pop menus are
 * shown for the chosen modules. They also check how one file is merged into a copy of a base file
 * with renamed ids and cloned workspaces, and that a failed merge leaves the target file as it
 * was.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Customization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareRio.Tests
{
    public class AlviroTests
    {
        /// <summary>
        /// Items are marked for a module either by an Alias or by their ElementID, next to items
        /// with no mark, so each matching rule shows up once in the assertions.
        /// </summary>
        const string VisibilityCuix = @"<Customization>
  <MenuGroup Name='ACAD'>
    <Toolbar ElementID='TB_B'><Alias>ELBENOR_B_TB</Alias></Toolbar>
    <Toolbar ElementID='ELBENOR_A_TB' />
    <Toolbar ElementID='TB_OTHER' />
    <PopMenu ElementID='POP_C'><Alias>ELBENOR_C</Alias></PopMenu>
    <RibbonRoot>
      <RibbonTabSource ElementID='TAB_A'><Alias>ELBENOR_A</Alias></RibbonTabSource>
      <RibbonTabSource ElementID='TAB_AB'><Alias>ELBENOR_AB</Alias></RibbonTabSource>
      <RibbonTabSource ElementID='ELBENOR_A_TAB' />
      <RibbonTabSource ElementID='TAB_OTHER' />
    </RibbonRoot>
  </MenuGroup>
  <Workspace Name='W'>
    <WorkspaceRibbonRoot>
      <WorkspaceTab TabId='TAB_A' Show='false' />
      <WorkspaceTab TabId='TAB_AB' />
      <WorkspaceTab TabId='ELBENOR_A_TAB' />
      <WorkspaceTab TabId='TAB_OTHER' Show='false' />
    </WorkspaceRibbonRoot>
    <WorkspaceToolbar ToolbarId='TB_B' Display='0' />
    <WorkspaceToolbar ToolbarId='ELBENOR_A_TB' Display='0' />
    <WorkspaceToolbar ToolbarId='TB_OTHER' Display='0' />
    <WorkspaceToolbar ToolbarId='POP_C' />
    <WorkspacePopMenu PopMenuID='POP_C' />
  </Workspace>
</Customization>";

        /// <summary>
        /// Base file with two partial files, one item of each menu kind and two workspaces, one
        /// English and one German, each with its own quick access toolbar and tab.
        /// </summary>
        const string MainCuix = @"<Customization>
  <PartialCuiFile>support/Elbenor_old.cuix</PartialCuiFile>
  <PartialCuiFile>support/sofiplus.cuix</PartialCuiFile>
  <MenuGroup Name='ACAD'>
    <MacroGroup Name='ACAD' />
    <Toolbar ElementID='TB' />
    <PopMenu ElementID='POP' />
    <RibbonRoot>
      <RibbonPanelSource ElementID='PNL' />
      <RibbonTabSource ElementID='TAB' />
      <RibbonTabSelector ElementID='SEL' />
    </RibbonRoot>
  </MenuGroup>
  <Workspace Name='2D Drafting &amp; Annotation'>
    <WorkspaceQuickAccessToolbar ToolbarId='QAT_EN' />
    <WorkspaceRibbonRoot><WorkspaceTab TabId='TAB_EN' /></WorkspaceRibbonRoot>
    <WorkspaceToolbar ToolbarId='TB' />
  </Workspace>
  <Workspace Name='2D-Zeichnung &amp; Beschriftung'>
    <WorkspaceQuickAccessToolbar ToolbarId='QAT_DE' />
    <WorkspaceRibbonRoot><WorkspaceTab TabId='TAB_DE' /></WorkspaceRibbonRoot>
    <WorkspaceToolbar ToolbarId='TB' />
    <WorkspacePopMenu PopMenuID='POP' />
  </Workspace>
</Customization>";

        // TB and TAB are also in the main file: TB is cloned under a new id, TAB is skipped.
        const string BrarerioCuix = @"<Customization>
  <MenuGroup Name='BRARERIO'>
    <MacroGroup Name='BRARERIO'><MenuMacro ElementID='MMU_3562' /></MacroGroup>
    <Toolbar ElementID='TB' />
    <PopMenu ElementID='POP_S' />
    <LspFile>support/lisp/s.lsp</LspFile>
    <RibbonRoot>
      <RibbonPanelSource ElementID='PNL_S' />
      <RibbonTabSource ElementID='TAB' />
      <RibbonTabSource ElementID='TAB_S' />
      <RibbonTabSelector ElementID='SEL_S'><Tab>TAB</Tab><Tab>TAB_S</Tab></RibbonTabSelector>
    </RibbonRoot>
  </MenuGroup>
  <Workspace Name='SOFiCAD'><WorkspacePopMenu PopMenuID='POP_S' /></Workspace>
  <Workspace Name='SOFiCAD Klassisch' />
</Customization>";

        /// <summary>
        /// Runs a command with the answers on standard input and returns what it wrote to the
        /// command line.
        /// </summary>
        static string Run(Action<alviro> command, params string[] answers)
        {
            // The current writer is kept so it can be put back even if the command throws.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Answers are joined by newlines and end with one, so each prompt reads a complete
            // line.
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
            Console.SetOut(output);
            try
            {
                // Each run gets a new alviro, so no state carries over from an earlier run.
                command(new alviro());
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// A new folder whose name holds a space, as file names typed at the prompts may.
        /// </summary>
        static string NewFolder()
        {
            // The "N" format gives 32 hex digits without dashes, so every call gets a new folder.
            string folder = Path.Combine(Path.GetTempPath(), "acad " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AdjustVisibility_ShowsAndHidesElbenorItemsByModule()
        {
            string file = Path.Combine(NewFolder(), "main.cuix");
            File.WriteAllText(file, VisibilityCuix);
            // The answers are the file to edit and a comma-separated list of modules.
            string output = Run(a => a.adjustVisibilityCUIX_impl(), file, "ELBENOR_A,ELBENOR_B");

            Workspace ws = new CustomizationSection(file).Workspaces[0];
            // Exact module, module prefix without "_", id only (the aliases decide), not marked.
            Assert.Equal(new[] { true, false, false, false }, ws.WorkspaceRibbonRoot.WorkspaceTabs.Select(t => t.Show));
            // Alias with "module_" prefix, id with "module_" prefix, not marked, not a toolbar.
            Assert.Equal(new short[] { 1, 1, 0, 1 }, ws.WorkspaceToolbars.Select(t => t.Display));
            Assert.Equal(0, ws.WorkspacePopMenus[0].Display);
            // An entry under WorkspaceToolbars that names a pop menu is reported on the command
            // line, and the run still completes and writes its changes.
            Assert.Contains("ERROR: adjustVisibilityCUIX:WorkspaceToolbars: POP_C", output);

            // A second run changes nothing, so the file is not written again.
            File.WriteAllText(file, File.ReadAllText(file) + "<!-- unchanged -->");
            // The appended marker would be lost if this run saved the file again.
            Run(a => a.adjustVisibilityCUIX_impl(), file, "ELBENOR_A,ELBENOR_B");
            Assert.EndsWith("<!-- unchanged -->", File.ReadAllText(file));
        }

        [Fact]
        public void AdjustVisibility_MissingFileOnlyLogsTheError()
        {
            string file = Path.Combine(NewFolder(), "missing.cuix");
            // Called directly without prompts; the missing file is not created, and the error goes
            // only to the log file under TEMP.
            new alviro().adjustVisibilityCUIX(file, "ELBENOR_A");

            Assert.False(File.Exists(file));
            // Only the end of the log is checked, because the file may already hold entries from
            // earlier runs.
            string log = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "normevia.log"));
            Assert.EndsWith("Error: File '" + file + "' does not exist. Cannot modifiy that file!\n", log);
        }

        [Fact]
        public void CloneCUIX_MergesBrarerioIntoCopyOfBaseFile()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "base.cuix"), MainCuix);
            File.WriteAllText(Path.Combine(folder, "brarerio.cuix"), BrarerioCuix);
            string target = Path.Combine(folder, "main.cuix");
            // The answers are the base file, the target to write and the folder that holds
            // brarerio.cuix.
            Run(a => a.cloneCUIX(), Path.Combine(folder, "base.cuix"), target, folder);

            var cs = new CustomizationSection(target);
            // Of the two partial files, only the second is kept.
            Assert.Equal(new[] { "support/sofiplus.cuix" }, cs.PartialCuiFiles);
            // Merged items get a _1 suffix whether or not they clash: MMU_3562 becomes MMU_3562_1,
            // and TB becomes TB_1 next to the base TB.
            Assert.Equal("MMU_3562_1", Assert.Single(cs.MenuGroup.MacroGroups[0].MenuMacros).ElementID);
            Assert.Equal(new[] { "TB", "TB_1" }, cs.MenuGroup.Toolbars.Select(t => t.ElementID));
            // The LSP file is kept by file name only, without its support/lisp folder.
            Assert.Equal(new[] { "s.lsp" }, cs.MenuGroup.LspFiles);
            RibbonRoot ribbon = cs.MenuGroup.RibbonRoot;
            Assert.Equal(new[] { "PNL", "PNL_S_1" }, ribbon.RibbonPanelSources.Select(p => p.ElementID));
            Assert.Equal(new[] { "TAB", "TAB_S_1" }, ribbon.RibbonTabSources.Select(t => t.ElementID));
            // The selector keeps only the tab that was merged, under its new id; TAB, skipped as
            // already present, drops out of it.
            Assert.Equal(new[] { "TAB_S_1" }, ribbon.RibbonTabSelectors.Single(s => s.ElementID == "SEL_S_1").Tabs);

            // The German reference comes first; the pure ribbon workspace takes no toolbars.
            Workspace sofiCad = cs.getWorkspace("SOFiCAD");
            // This workspace hides the menu bar and holds one tab, taken from the reference
            // workspace.
            Assert.Equal(MenuBarToggle.HideMenu, sofiCad.MenuBar);
            Assert.Equal("TAB_DE", Assert.Single(sofiCad.WorkspaceRibbonRoot.WorkspaceTabs).TabId);
            Assert.Equal("QAT_DE", sofiCad.WorkspaceQuickAccessToolbar.ToolbarId);
            Assert.Empty(sofiCad.WorkspaceToolbars);
            // Pop menus start with the one from the merged workspace, followed by the base file's
            // POP and the renamed POP_S_1.
            Assert.Equal(new[] { "POP_S", "POP", "POP_S_1" }, sofiCad.WorkspacePopMenus.Select(p => p.PopMenuID));

            // No classic workspace in the base file, so the first one is the reference.
            Workspace classic = cs.getWorkspace("SOFiCAD Klassisch");
            // The classic workspace shows the menu bar and takes its quick access toolbar and
            // toolbars from the English workspace.
            Assert.Equal(MenuBarToggle.ShowMenu, classic.MenuBar);
            Assert.Equal("QAT_EN", classic.WorkspaceQuickAccessToolbar.ToolbarId);
            Assert.Equal("TB", Assert.Single(classic.WorkspaceToolbars).ToolbarId);

            var names = new StringCollection();
            new alviro().getWrkSpaceNames(target, names);
            // The base file's two workspaces plus the two cloned ones give four names.
            Assert.Equal(4, names.Count);
        }

        [Fact]
        public void CloneCUIX_FailedMergeIsNotSaved()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "brarerio.cuix"), BrarerioCuix);
            string target = Path.Combine(folder, "main.cuix");

            // The workspace 'SOFiCAD' is there already, so cloning it fails.
            string withWorkspace = MainCuix.Replace("</Customization>", "<Workspace Name='SOFiCAD' /></Customization>");
            File.WriteAllText(target, withWorkspace);
            // With an empty answer for the base file, the existing target is used as the base, so
            // its own workspace of that name causes the clash.
            Assert.Contains("ERROR: Failed.", Run(a => a.cloneCUIX(), "", target, folder));
            // The text is unchanged, so nothing was saved after the error.
            Assert.Equal(withWorkspace, File.ReadAllText(target));

            // The workspaces clone, then merging ribbon panels into a file without any throws.
            string withoutPanels = MainCuix.Replace("<RibbonPanelSource ElementID='PNL' />", "");
            File.WriteAllText(target, withoutPanels);
            Assert.Contains("ERROR: Failed.", Run(a => a.cloneCUIX(), "", target, folder));
            Assert.Equal(withoutPanels, File.ReadAllText(target));
        }
    }
}
