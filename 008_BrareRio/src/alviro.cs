/*
 * Two AutoCAD commands edit CUIX customization files on disk through the Customization API. The
 * visibility command loads a file and walks its workspaces. There it shows or hides ribbon tab
 * references, toolbars and pop menus whose aliases or ids carry a fixed prefix, depending on a
 * comma list of module names, and saves only if something changed. The clone command can first
 * copy a base file over the target, then merges brarerio.cuix into it: it drops old prefixed
 * partials and clones a macro, toolbars, menus and LSP references. Next it clones each source
 * workspace, fills it from a matching target workspace and copies contextual ribbon items. The
 * target is saved only when no workspace clone fails, no exception escapes and the contextual step
 * reports success.
 */
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;

namespace BrareRio
{
  /// <summary>
  /// The command methods and helpers share only the editor field; everything else lives in locals,
  /// so each command run starts again from the files on disk.
  /// </summary>
  public class alviro
    {
        /// <summary>
        /// Read once when the instance is created, so prompts go to the editor of the document that
        /// was active at that moment.
        /// </summary>
        Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
        // The CommandMethod attribute can be applied to any public  member 
        // function of any public class.
        // The function should take no arguments and return nothing.
        // If the method is an intance member then the enclosing class is 
        // intantiated for each document. If the member is a static member then
        // the enclosing class is NOT intantiated.
        //
        // NOTE: CommandMethod has overloads where you can provide helpid and
        // context menu.

        [CommandMethod("SOFADJUSTCUIX_IMPL")]
        public void adjustVisibilityCUIX_impl()
        {
            // AllowSpaces lets the path contain spaces; StringResult is used without checking the
            // prompt status, so an empty answer flows on and is stopped by the File.Exists check
            // in adjustVisibilityCUIX.
            string strFileName = ed.GetString(new PromptStringOptions("Specify cuix file to adjust visibility:") { AllowSpaces = true }).StringResult;
            // This prompt has no AllowSpaces, so a space ends the input and the module list must
            // be typed without blanks, for example MOD_A,MOD_B.
            string strModules = ed.GetString("Specify modules to activate (Separated by ','):").StringResult;
            adjustVisibilityCUIX(strFileName, strModules);
        }


        /// <summary>
        /// Public, so it can also be called without prompts. For each workspace it updates three
        /// kinds of references in turn: ribbon tab references through Show, toolbars and pop menus
        /// through Display as 1 or 0. Items without the prefix keep their value, so a rerun with
        /// another module list only changes prefixed items.
        /// </summary>
        public  void adjustVisibilityCUIX(string strMainFile, string strModules)
        {
                // Both inputs are logged before validation, so a failed run still shows what was
                // passed.
                WriteMessage(string.Format("adjustVisibilityCUIX.strTargetFile={0}", strMainFile));
                WriteMessage(string.Format("adjustVisibilityCUIX.strModules={0}",    strModules));
            // A missing file ends the call before any load, so nothing is created or saved.
            if (!File.Exists(strMainFile))
            {
                WriteMessage("Error: File '" + strMainFile + "' does not exist. Cannot modifiy that file!");
                return;
            }

            // Delimit by comma
            string[] visibleModules = strModules.Split(new char[] { ',' });

            // The whole file is loaded into memory; every change below touches only this object
            // until Save is called.
            CustomizationSection cuiCloneInto = new CustomizationSection(strMainFile);

            WorkspaceCollection ws_col = cuiCloneInto.Workspaces;


            // Each workspace holds its own references, so the same rule is applied to every
            // workspace separately.
            for (int i = 0; i < ws_col.Count; i++)
            {
                Workspace ws = ws_col[i];

                // Process all Tabs
                foreach (WSRibbonTabSourceReference wsRibbon in ws.WorkspaceRibbonRoot.WorkspaceTabs)
                {
                    //	Convert the CUI element to a ribbon tab.
                    CustomizationElement elementTab = cuiCloneInto.LookupElement(wsRibbon.TabId);
                    // The as cast turns a failed lookup or an element of another type into null,
                    // which the next check skips without logging.
                    RibbonTabSource tabRibbonSource = elementTab as RibbonTabSource;
                    if (tabRibbonSource != null)
                    {
                        // Only tabs marked by an alias or a tab id starting with "ELBENOR" are
                        // touched. All other tabs keep their Show value.
                        if (isBrarerioItem(tabRibbonSource.Aliases) || isBrarerioItem(wsRibbon.TabId))
                        {
                            // Visibility follows the tab's aliases only, even when just the tab id
                            // carried the prefix; such a tab with no aliases is hidden, because
                            // isVisibleItem returns false for an empty alias collection.
                            wsRibbon.Show = isVisibleItem(tabRibbonSource.Aliases, visibleModules);
                        }
                    }
                }

                // Process all toolbars

                foreach (WorkspaceToolbar wsTB in ws.WorkspaceToolbars)
                {
                    // Each toolbar has its own try, so one bad reference is logged and the loop
                    // moves on; the direct cast throws InvalidCastException if the id resolves to
                    // an element that is not a toolbar.
                    try
                    {
                        //	Convert the CUI element to a toolbar.
                        Toolbar elementTB =
                          (Toolbar)cuiCloneInto.LookupElement(wsTB.ToolbarId);
                        if (elementTB == null)
                            continue;

                        // Aliases take precedence; the element id is used only when no alias
                        // carries the "ELBENOR" prefix.
                        if (isBrarerioItem(elementTB.Aliases))
                        {
                            // Display is a short flag here: 1 shows the toolbar, 0 hides it.
                            wsTB.Display = isVisibleItem(elementTB.Aliases, visibleModules) ? (short)1 : (short)0;
                        }
                        else if (isBrarerioItem(wsTB.ToolbarId))
                        {
                            // The toolbar id itself is matched against the module names: an id
                            // equal to a module, or starting with the module followed by "_", is
                            // shown.
                            wsTB.Display = isVisibleItem(wsTB.ToolbarId, visibleModules) ? (short)1 : (short)0;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        WriteMessage("ERROR: adjustVisibilityCUIX:WorkspaceToolbars: " + wsTB.ToolbarId + " Exception: " + ex.Message);
                    }
                }


                // Process all popmenus

                foreach (WorkspacePopMenu wsMenu in ws.WorkspacePopMenus)
                {
                    // Same pattern as the toolbar loop: a try per item, a direct cast, and aliases
                    // checked before the menu id.
                    try
                    {
                        //	Convert the CUI element to a menu.
                        PopMenu elementMenu =
                          (PopMenu)cuiCloneInto.LookupElement(wsMenu.PopMenuID);
                        if (elementMenu == null)
                            continue;

                        if (isBrarerioItem(elementMenu.Aliases))
                        {
                            wsMenu.Display = isVisibleItem(elementMenu.Aliases, visibleModules) ? (short)1 : (short)0;
                        }
                        else if (isBrarerioItem(wsMenu.PopMenuID))
                        {
                            wsMenu.Display = isVisibleItem(wsMenu.PopMenuID, visibleModules) ? (short)1 : (short)0;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        WriteMessage("ERROR: adjustVisibilityCUIX:WorkspacePopMenus: " + wsMenu.PopMenuID + " Exception: " + ex.Message);

                    }
                }

            }



            // Save runs only when the section reports changes, so a run that matches nothing
            // leaves the file untouched.
            if (cuiCloneInto.IsModified)
            {
                cuiCloneInto.Save();
            }


        }

        private bool isBrarerioItem(AliasCollection aliases)
        {
            // True if any alias starts with "ELBENOR". The comparison is case sensitive, and an empty
            // alias collection gives false.
            foreach (string a in aliases)
            {
                if (a.StartsWith("ELBENOR"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first alias that matches. The string overload logs each alias it
        /// tests, so aliases after the first match are not logged; an empty collection gives false.
        /// </summary>
        private bool isVisibleItem(AliasCollection aliases, String[] visibleModules)
        {
            foreach (string a in aliases)
            {
                if (isVisibleItem(a, visibleModules))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Case sensitive like the alias overload; applied to ribbon tab ids, toolbar ids and pop
        /// menu ids.
        /// </summary>
        private bool isBrarerioItem(string alias)
        {
            return alias.StartsWith("ELBENOR");
        }



        /// <summary>
        /// Walks the module list in order and stops at the first module that matches; a call with
        /// no match logs a single NOT visible line for the alias.
        /// </summary>
        private bool isVisibleItem(string alias, String[] visibleModules)
        {
            foreach (string v in visibleModules)
            {
                // Exact, case-sensitive comparison: module MOD_A matches alias MOD_A but not
                // mod_a.
                if (v == alias)
                {
                    WriteMessage("[VIS] alias '" + alias + "' is visible - because it equals the module name");
                    return true;
                }
                // Matches a module either exactly or as a prefix followed by "_". For example
                // module "ELBENOR_A" matches "ELBENOR_A" and "ELBENOR_A_TAB" but not "ELBENOR_AB". An empty module
                // entry, as from a trailing comma, matches aliases starting with "_".
                if (alias.StartsWith(v + "_"))
                {
                    WriteMessage("[VIS] alias '" + alias + "' is visible - because it starts with the module name '" + v + "'");
                    return true;

                }
            }

            WriteMessage("[VIS] alias '" + alias + "' is NOT visible");

            return false;
        }


            /// <summary>
            /// Copies an optional base file over the target, then merges brarerio.cuix from the
            /// given directory into the target through CloneCui.
            /// </summary>
            [CommandMethod("SOFCLONECUIX_IMPL")]
        public void cloneCUIX()
        {
            string strSourceCUIXFile = ed.GetString(new PromptStringOptions("Specify base cuix file:") { AllowSpaces = true }).StringResult;
            string strTargetCUIXFile = ed.GetString(new PromptStringOptions("Specify cuix file to modify:") { AllowSpaces = true }).StringResult;
            string strCUIXPath = ed.GetString(new PromptStringOptions("Specify path to cuixfiles:") { AllowSpaces = true }).StringResult;
            // CloneCui appends the partial's file name directly to this path, so it needs a
            // trailing separator: D:/ui becomes D:/ui/ and the partial is read from
            // D:/ui/brarerio.cuix.
            if (!strCUIXPath.EndsWith("/"))
            {
                strCUIXPath += "/";
            }


            WriteMessage(string.Format("SOFCLONECUIX_IMPL.strSourceCUIXFile=" + strSourceCUIXFile));
            WriteMessage(string.Format("SOFCLONECUIX_IMPL.strTargetCUIXFile=" + strTargetCUIXFile));
            WriteMessage(string.Format("SOFCLONECUIX_IMPL.strCUIXPath=" + strCUIXPath));
            // An empty base path skips the copy, so the merge runs on the target as it is now;
            // cloneWorkSpace then fails for any source workspace whose name is already in the
            // target.
            if (strSourceCUIXFile.Length > 0)
            {
                // copy original cuix to target location (overwrite)
                WriteMessage("Attempting to copy base cuix over main cuix.\n" +
                       "From: " + strSourceCUIXFile + "\nTo: " + strTargetCUIXFile);

                // A failed copy returns before any merge is attempted.
                try
                {
                    // true = overwrite if destination file already exists
                    System.IO.File.Copy(strSourceCUIXFile, strTargetCUIXFile, true);
                }
                catch (System.Exception exc)
                {
                    WriteMessage("ERROR: Could not copy base CUIX file." +
                        "\nFrom '" + strSourceCUIXFile +
                        "'\nTo:'" + strTargetCUIXFile +
                        "'\nError: " + exc.Message);
                    return;
                }
            }

            // continue with typical cloning proces for cui partials


            bool bRes = CloneCui(strTargetCUIXFile, strCUIXPath);

            // CloneCui logs its own details; this only adds a final failure line.
            if (!bRes)
            {

                WriteMessage("ERROR: Failed.\n");
            }
        }

        /// <summary>
        /// Merges in a fixed order: partial cleanup, macro, toolbars, pop menus, LSP references,
        /// workspaces, contextual ribbon items. Pop menus are cloned before the workspace loop
        /// because that loop finds their clones through map_popmenu_old_new. Returns false on a
        /// missing file, an empty target workspace list, a failed workspace clone, an exception or
        /// a failed save.
        /// </summary>
        private bool CloneCui(string strTargetFile, string strSourceFilePath)
        {
            // Starts false and is overwritten by each cloneWorkSpace call, then by
            // cloneContextualStuff and finally by Save, so at the end it holds the result of the
            // last step that ran.
            bool bRes = false;

            if (!File.Exists(strTargetFile))
            {
                WriteMessage("ERROR: File '" + strTargetFile + "' does not exist!");
                return false;
            }
            // The target is loaded before the source is checked; the early return that follows
            // saves nothing.
            CustomizationSection cuiCloneInto = new CustomizationSection(strTargetFile);


            // The source partial is always "brarerio.cuix" in the given directory.
            string strCUIFile = strSourceFilePath + "brarerio.cuix";
            if (!File.Exists(strCUIFile))
            {
                WriteMessage("ERROR: File '" + strCUIFile + "' does not exist. Cannot integrate that file!");
                return false;
            }

            WriteMessage("Source CUIX: " + strCUIFile);
            CustomizationSection cuiCloneFrom = new CustomizationSection(strCUIFile);

            // All steps up to the contextual copy share this one try, so an exception in any of
            // them skips the remaining steps and sets the result to false, which blocks the save.
            try
            {
                // ---------------------------------------------------------
                // REMOVE OLD PARTIAL CUI REFERENCES
                // ---------------------------------------------------------

                StringCollection partialsToRemove = new StringCollection();
                // Names are collected first and removed in a second loop, because changing a
                // StringCollection while it is enumerated makes the enumerator throw.
                foreach (string strPartial in cuiCloneInto.PartialCuiFiles)
                {
                    WriteMessage("Found Partial CUI: " + strPartial);
                    // Only the file name is compared, lowered: C:/ui/Foo.cuix is tested as
                    // foo.cuix.
                    string strPartialName = Path.GetFileName(strPartial);
                    string strPartialLower = strPartialName.ToLower();
                    // Drops every partial whose file name starts with "elbenor", ignoring case, but
                    // keeps names starting with "sofiplus". For example "SOFtools.cuix" is removed
                    // and "SofiPlus_x.cuix" is kept.
                    if (strPartialLower.StartsWith("elbenor") && !strPartialLower.StartsWith("sofiplus"))
                    {
                        partialsToRemove.Add(strPartial);
                    }
                }
                foreach (string strPartial in partialsToRemove)
                {
                    WriteMessage("Removing Partial CUI: " + strPartial);
                    cuiCloneInto.PartialCuiFiles.Remove(strPartial);
                }


                // ---------------------------------------------------------
                // INTEGRATE MACROS
                // ---------------------------------------------------------

                // clone start macro
                MenuMacro macro;
                // A missing macro only logs a warning; the merge continues without it.
                macro = cuiCloneFrom.FindMenuMacro("MMU_3562");
                if (null == macro)
                {
                    WriteMessage("WARNING: Could not find source macro 'MMU_3562'!");
                }
                else
                {
                    macro = cuiCloneInto.CloneMenuMacro(macro, true);
                    if (null == macro)
                    {
                        WriteMessage("ERROR: Could not clone source macro 'MMU_3562'!");
                    }
                    else
                    {
                        // The cloned macro is added to the first macro group of the target's menu
                        // group.
                        cuiCloneInto.MenuGroup.MacroGroups[0].AddMacro(macro);
                    }
                }




                // ---------------------------------------------------------
                // INTEGRATE TOOLBARS
                // ---------------------------------------------------------


                WriteMessage("\nCloning toolbars:\n");

                // One action value is shared by the toolbar and the pop menu clone calls; since it
                // is passed by ref, whatever a call leaves in it is what the next call starts
                // with.
                ContainerCloneAction action = ContainerCloneAction.CreateNew;

                // Unlike the pop menu loop this loop has no per-item try, so an exception on any
                // toolbar ends the whole merge through the outer catch.
                foreach (Toolbar tcon in cuiCloneFrom.MenuGroup.Toolbars)
                {
                    // Each clone is placed relative to the target's first toolbar.
                    Toolbar cloned = cuiCloneInto.MenuGroup.Toolbars.Clone(tcon,
                                                          cuiCloneInto.MenuGroup.Toolbars[0],
                                                          ref action);


                    // A null clone is only logged; the loop goes on with the next toolbar.
                    if (null == cloned)
                        WriteMessage("ERROR: Failed to clone From='" + ((CustomizationElement)tcon).ElementID + "' (" + tcon.Name + ")");
                    else
                        WriteMessage("INFO: Cloned From='" + ((CustomizationElement)tcon).ElementID + "' (" + tcon.Name + ") -> To='" + ((CustomizationElement)cloned).ElementID + "'");
                }

                WriteMessage("\n");

                // ---------------------------------------------------------
                // INTEGRATE POPMENUS
                // ---------------------------------------------------------


                WriteMessage("\nCloning menus:\n");

                // maps the source PopMenu id to the cloned PopMenu
                Dictionary<string, PopMenu> map_popmenu_old_new = new Dictionary<string, PopMenu>();
                // Each pop menu has its own try, so a failed clone or a duplicate source id in the
                // map is logged and the remaining menus are still cloned.
                foreach (PopMenu popmenu in cuiCloneFrom.MenuGroup.PopMenus)
                {
                    try
                    {
                        PopMenu cloned = cuiCloneInto.MenuGroup.PopMenus.Clone(popmenu,
                                                                        cuiCloneInto.MenuGroup.PopMenus[0],
                                                                         ref action);

                        if (null == cloned)
                            WriteMessage("ERROR: Failed to clone From='" + ((CustomizationElement)popmenu).ElementID + "' (" + popmenu.Name + ")");
                        else
                        {
                            WriteMessage("INFO: Cloned From='" + ((CustomizationElement)popmenu).ElementID + "' (" + popmenu.Name + ") -> To='" + ((CustomizationElement)cloned).ElementID + "'");
                            // Only successful clones enter the map; menus that failed are later
                            // reported as missing by the workspace pop menu check.
                            map_popmenu_old_new.Add(((CustomizationElement)popmenu).ElementID, cloned);
                        }
                    }
                    catch (System.Exception er)
                    {
                        WriteMessage("ERROR: (EXC) Failed to clone From='" + ((CustomizationElement)popmenu).ElementID + "' (" + popmenu.Name + ") due to: " + er.Message);
                    }
                }
                WriteMessage("\n");

                // ---------------------------------------------------------
                // INTEGRATE LSP REFERNCES
                // ---------------------------------------------------------

                WriteMessage("\nCloning LSP references:\n");

                // Only the bare file name reaches the target: C:/lisp/tools.lsp is added as
                // tools.lsp, so the target does not carry the source directory.
                for (int i = 0; i < cuiCloneFrom.MenuGroup.LspFiles.Count; i++)
                {
                    string strFileName = cuiCloneFrom.MenuGroup.LspFiles[i];
                    string strBaseFn = Path.GetFileName(strFileName);
                    WriteMessage("INFO: lsp=" + strFileName + " -> lsp_filename=" + strBaseFn);

                    cuiCloneInto.MenuGroup.LspFiles.Add(strBaseFn);

                }

                WriteMessage("\n");

                // ---------------------------------------------------------
                // INTEGRATE RIBBONS
                // ---------------------------------------------------------

                WorkspaceCollection WSCollectionTo = cuiCloneInto.Workspaces;
                // Names are taken before any workspace is cloned, so workspaces added in this loop
                // are never chosen as a reference.
                StringCollection workspaceNames = new StringCollection();

                // With no target workspace there is nothing to copy settings from; this return
                // inside the try still runs the finally block and skips the save.
                if (WSCollectionTo.Count <= 0)
                {
                    WriteMessage("ERROR: Failed to Get the WorkspaceCollection from main cuix file!");
                    return false;
                }

                // key: damm wir brauchen hier eine liste der WS - eben weil das die tabs nicht drinne sind
                for (int i = 0; i < WSCollectionTo.Count; i++)
                {
                    workspaceNames.Add(WSCollectionTo[i].Name);
                    WriteMessage("INFO: Found workspace in target: " + WSCollectionTo[i].Name);
                }

                // iterate over workspaces from source cuix (usually our brarerio.cuix partial)
                for (int i = 0; i < cuiCloneFrom.Workspaces.Count; i++)
                {
                    string strWSName = cuiCloneFrom.Workspaces[i].Name;
                    string WSNameClassic;
                    // Picks the target workspace that supplies ribbon, toolbar, menu and quick
                    // access settings. A source name containing "lassi" after its first character,
                    // such as AutoCAD Classic (index 9), takes the classic branch; every other
                    // name takes the drafting branch. Each branch prefers the German name and
                    // falls back to the English one without checking that it exists.
                    if (strWSName.IndexOf("lassi") > 0)
                    {
                        // search classic
                        WSNameClassic = "AutoCAD Klassisch";
                        int indexClassic = workspaceNames.IndexOf(WSNameClassic);
                        if (indexClassic < 0)
                        {
                            WSNameClassic = "AutoCAD Classic";
                        }
                    }
                    else
                    {
                        // search AutoCAD
                        WSNameClassic = "2D-Zeichnung & Beschriftung";
                        int indexClassic = workspaceNames.IndexOf(WSNameClassic);

                        if (indexClassic < 0)
                        {
                            WSNameClassic = "2D Drafting & Annotation";
                        }
                    }

                    // still not find, use the first one
                    if (workspaceNames.IndexOf(WSNameClassic) < 0)
                    {
                        WriteMessage("WARNING: Base Workspace '" + WSNameClassic + "' not found. Using '" + workspaceNames[0] + "' instead");
                        WSNameClassic = workspaceNames[0];
                    }

                    WriteMessage("\nCloning workspace:'" + strWSName + "' using '" + WSNameClassic + "' as reference.");

                    // cloning the whole stuff
                    bRes = cloneWorkSpace(cuiCloneInto, cuiCloneFrom, strWSName, WSNameClassic);

                    // A failed workspace clone ends the merge here and returns false, so nothing is
                    // saved for this run.
                    if (!bRes)
                    {
                        WriteMessage("SEVERE ERROR: Error cloning workspace '" + strWSName + "' from '" + strCUIFile + "'.");
                        return false;
                    }


                    // The clone is looked up again by name, since cloneWorkSpace returns only a
                    // success flag.
                    int idxTargetWsName = cuiCloneInto.Workspaces.IndexOfWorkspaceName(strWSName);
                    if (idxTargetWsName < 0)
                    {
                        // Hmm - should be there ... but let's skip this WS for now
                        WriteMessage("SEVERE ERROR: Cloning returned true but cloned WS could not be found!");
                    }
                    else
                    {
                        Workspace workspaceCloned = cuiCloneInto.Workspaces[cuiCloneInto.Workspaces.IndexOfWorkspaceName(strWSName)];

                        if (null == workspaceCloned)
                        {
                            // Hmm - should be there ... but let's skip this WS for now
                            WriteMessage("SEVERE ERROR: Cloning returned true but cloned WS could not be found!");
                        }
                        else
                        {
                            // The one workspace name written here gets its menu bar hidden; every
                            // other cloned workspace shows it.
                            workspaceCloned.MenuBar = (strWSName == "SOFiCAD") ? MenuBarToggle.HideMenu : MenuBarToggle.ShowMenu;
                            WriteMessage("INFO: Setting MenuBar property to " + workspaceCloned.MenuBar);
                        }

                        // The source workspace's pop menu references drive the check below; each
                        // one is translated to its cloned menu through the map keyed by source id.
                        Workspace sourceWS = cuiCloneFrom.getWorkspace(strWSName);

                        // Serious Bug in AutoCAD+CUIX - hack to ensure that contextual tabs are available
                        foreach (WorkspacePopMenu wsPopMenu in sourceWS.WorkspacePopMenus)
                        {
                            WriteMessage("INFO: Ensuring WorkspacePopMenu exists for source id '" + wsPopMenu.PopMenuID + "'...");

                            // Look for the PopMenu on the map_popmenu_old_new - as key we use the old id
                            if (!map_popmenu_old_new.ContainsKey(wsPopMenu.PopMenuID))
                            {
                                WriteMessage("ERROR: Could not find target PopMenu for source id '" + wsPopMenu.PopMenuID + "'.");
                                continue;
                            }

                            PopMenu popMenuToFind = map_popmenu_old_new[wsPopMenu.PopMenuID];

                            // A reference is created in the cloned workspace only when FindWSPop
                            // finds none, so existing references are not duplicated; a failed
                            // create is only logged.
                            WorkspacePopMenu wsFound = cuiCloneInto.FindWSPop(workspaceCloned, popMenuToFind, cuiCloneInto.MenuGroup.Name);
                            if (null == wsFound)
                            {
                                WriteMessage("INFO: WorkspacePopMenu does not exist - creating...");
                                WorkspacePopMenu wsNew = cuiCloneInto.CreateWSPop(workspaceCloned, popMenuToFind, cuiCloneInto.MenuGroup.Name);
                                if (null == wsNew)
                                {
                                    WriteMessage("ERROR: Could not created target WSPop.");
                                }
                            }

                        }
                    }

                } // iteration over ws in source cuix


                // ---------------------------------------------------------
                // INTEGRATE CONTEXTUAL OBJECTS
                // ---------------------------------------------------------

                bRes = cloneContextualStuff(cuiCloneInto, cuiCloneFrom);

                if (!bRes)
                {
                    WriteMessage("ERROR: Error cloning contextual UI from '" + strCUIFile + "'.");
                }
            }
            catch (System.Exception ex)
            {
                WriteMessage("----- Severe Error:");
                WriteMessage(ex.Message);
                bRes = false;
            }
            finally
            {
                // Runs on every exit from the try, including the early returns for missing
                // workspaces and failed workspace clones, so this line does not mean success.
                WriteMessage("\nFinished cloning!");
            }


            // Saving happens only on success. An exception caught above sets bRes false, so a
            // partly merged file is not written.
            if (bRes)
            {
                // Workaround for CUIX->CUI problem - but only useful in CUI context
                WriteMessage("INFO: MenuGroupName = " + cuiCloneInto.MenuGroupName);

                // If nothing changed the result stays true without writing; otherwise the save
                // result becomes the return value.
                if (cuiCloneInto.IsModified)
                {
                    WriteMessage("INFO: Saving customization file...");

                    bRes = cuiCloneInto.Save();
                    if (!bRes)
                    {
                        WriteMessage("ERROR: Error while saving customization file.");
                    }

                    WriteMessage("INFO: Done.");
                }
            }
            return bRes;
        }


        /// <summary>
        /// Copies ribbon panel sources, then tab sources, then tab selectors from the source menu
        /// group into the target. Items the target collection already reports through IndexOf are
        /// skipped, and new ones are placed relative to the current last item. Tabs come before
        /// selectors because mapIdClonedtoNew, filled in the tab pass, rewrites the selectors' tab
        /// ids.
        /// </summary>
        private bool cloneContextualStuff(CustomizationSection cuiCloneInto, CustomizationSection cuiCloneFrom)
        {

            // ---------------------------------------------------------
            // clone contextual UI
            // We need to clone the RibbonRoot and PopMenus before contextual items
            // ---------------------------------------------------------

            WriteMessage("Cloning contextual UI ...");

            RibbonRoot cloneIntoRibbonRoot = cuiCloneInto.MenuGroup.RibbonRoot;
            RibbonRoot cloneFromRibbonRoot = cuiCloneFrom.MenuGroup.RibbonRoot;

            // Clone all the RibbonPanelSources that are new.
            RibbonPanelSourceCollection cloneIntoPanelSources = cloneIntoRibbonRoot.RibbonPanelSources;
            RibbonPanelSourceCollection cloneFromPanelSources = cloneFromRibbonRoot.RibbonPanelSources;

            // I am not sure why we look individually an nont simply overwrite the collection
            for (int i = 0; i < cloneFromPanelSources.Count; i++)
            {
                RibbonPanelSource cloneFromPanelSource = cloneFromPanelSources[i];
                // IndexOf searches the target collection; a source panel already found there is
                // not cloned again.
                if (-1 != cloneIntoPanelSources.IndexOf(cloneFromPanelSource))
                    continue;

                if (0 == cloneIntoPanelSources.Count)
                    WriteMessage("WARNING: cloneIntoPanelSources.Count == 0");
                // Read again on each pass, so every new panel is placed relative to whatever item
                // is last at that moment, possibly the one cloned just before.
                RibbonPanelSource posPanel = cloneIntoPanelSources[cloneIntoPanelSources.Count - 1];

                RibbonPanelSource newPanelSource = cloneIntoPanelSources.Clone(cloneFromPanelSource, posPanel);
                WriteMessage("Cloned RibbonPanelSource: " + ((CustomizationElement)cloneFromPanelSource).ElementID + " (" + cloneFromPanelSource.Name +
                       ") -> " + ((CustomizationElement)newPanelSource).ElementID + " (" + newPanelSource.Name + ")");
            }


            // Add the clone from ribbon tab sources to the clone into source.
            // Need a map from old tab ids to new.
            RibbonTabSourceCollection cloneIntoTabSources = cloneIntoRibbonRoot.RibbonTabSources;
            RibbonTabSourceCollection cloneFromTabSources = cloneFromRibbonRoot.RibbonTabSources;
            // Maps source tab element ids to the ids of their clones. Tabs skipped because they
            // already exist get no entry, and a duplicate source id makes Add throw into
            // CloneCui's catch.
            Dictionary<string, string> mapIdClonedtoNew = new Dictionary<string, string>();
            for (int i = 0; i < cloneFromTabSources.Count; i++)
            {
                RibbonTabSource cloneFromTabSource = cloneFromTabSources[i];
                if (-1 != cloneIntoTabSources.IndexOf(cloneFromTabSource))
                    continue;

                if (0 == cloneIntoTabSources.Count)
                    WriteMessage("WARNING: cloneIntoTabSources.Count == 0");

                RibbonTabSource posTab = cloneIntoTabSources[cloneIntoTabSources.Count - 1];
                RibbonTabSource newTabSource = cloneIntoTabSources.Clone(cloneFromTabSource, posTab);
                mapIdClonedtoNew.Add(((CustomizationElement)cloneFromTabSource).ElementID, ((CustomizationElement)newTabSource).ElementID);
                WriteMessage("Cloned RibbonTabSource: " + ((CustomizationElement)cloneFromTabSource).ElementID + " (" + cloneFromTabSource.Name +
                       ") -> " + ((CustomizationElement)newTabSource).ElementID + " (" + newTabSource.Name + ")");
            }

            //--------------------------------------------------------------------
            // Add the clone from ribbon tab selectors to the clone into source. 

            RibbonTabSelectorCollection cloneIntoTabSelectors = cloneIntoRibbonRoot.RibbonTabSelectors;
            RibbonTabSelectorCollection cloneFromTabSelectors = cloneFromRibbonRoot.RibbonTabSelectors;
            for (int i = 0; i < cloneFromTabSelectors.Count; i++)
            {
                RibbonTabSelector tabSelector = cloneFromTabSelectors[i];
                if (-1 != cloneIntoTabSelectors.IndexOf(tabSelector))
                    continue;

                if (0 == cloneIntoTabSelectors.Count)
                    WriteMessage("WARNING: cloneIntoTabSelectors.Count == 0");
                RibbonTabSelector posTabSelector =
                  cloneIntoTabSelectors[cloneIntoTabSelectors.Count - 1];
                RibbonTabSelector newSelector = cloneIntoTabSelectors.Clone(tabSelector, posTabSelector);
                WriteMessage("Cloned RibbonTabSelector: " + ((CustomizationElement)tabSelector).ElementID + " (" + tabSelector.Rule +
                       ") -> " + ((CustomizationElement)newSelector).ElementID + " (" + newSelector.Rule + ")");

                // Each tab id of the cloned selector is removed, then appended again under its new
                // id if the tab was cloned in this run. Example: tabs T1 and T2 with the map T1 to
                // N1 leave only N1, and T2 is reported with a warning.
                string[] tabIds = newSelector.Tabs;
                foreach (string tabId in tabIds)
                {
                    newSelector.Remove(tabId);
                    string newTabId;
                    if (mapIdClonedtoNew.TryGetValue(tabId, out newTabId))
                    {
                        newSelector.Append(newTabId);
                    }
                    else
                    {
                        WriteMessage("WARNING: Could not xlate ID of tab:" + tabId);
                    }
                }


            }


            // No path returns false; problems surface as warnings or as exceptions caught by the
            // caller.
            return true;
        }




        /// <summary>
        ///  Clone a workspace from a cui file into workspace of another cui file
        /// </summary>
        private bool cloneWorkSpace(CustomizationSection cuiCloneInto, CustomizationSection cuiCloneFrom, string workspaceToClone, string workspaceToIntegrate)
        {



            // Any API exception is caught at the end and turned into false, which makes CloneCui
            // stop the merge.
            try
            {
                // ---------------------------------------------------------
                // CLONE PHASE
                // ---------------------------------------------------------

                // What does exist?

                WorkspaceCollection workspaceListInto = cuiCloneInto.Workspaces;

                // An existing workspace of this name makes the clone refuse, so merging twice into
                // the same target without a fresh base copy fails here.
                if (-1 != workspaceListInto.IndexOfWorkspaceName(workspaceToClone))
                {
                    WriteMessage("ERROR: Workspace '" + workspaceToClone + "' does already exist (unexpectedly)!");
                    return false;
                }


                // CLONE FROM SOURCE


                Workspace workspaceToCloneFrom = cuiCloneFrom.getWorkspace(workspaceToClone);
                ContainerCloneAction action = ContainerCloneAction.CreateNew;


                // The clone is placed relative to the target's first workspace.
                Workspace posWorkspace = workspaceListInto[0];

                Workspace cloned = workspaceListInto.Clone(workspaceToCloneFrom, posWorkspace, ref action);




                // -------------------------
                // Integrate contextual ribbon stuff in here 


                // Determine Base and the "new" (cloned) workspace

                // find AutoCAD Classic workspace searching in German and English
                // We search the un cloned because the cloned has no tabs....
                int idxBase = workspaceListInto.IndexOfWorkspaceName(workspaceToIntegrate);

                Workspace wsBase = workspaceListInto[idxBase];
                Workspace wsClone = cloned;

                WriteMessage("----------------------------------------------------------");
                WriteMessage("Integrate WS '" + wsBase.Name + "' into cloned WS '" + wsClone.Name + "'.");
                WriteMessage("----------------------------------------------------------");
                WSRibbonRoot wsBase_ribbonRoot = wsBase.WorkspaceRibbonRoot;
                WSRibbonRoot wsClone_ribbonRoot = wsClone.WorkspaceRibbonRoot;

                // The dumps below only log the tab, toolbar and menu references of source, base
                // and clone before the copy; they change nothing.
                WriteMessage("\nINFO: ToClone (" + workspaceToCloneFrom.Name + ") (BrareRio merge source)");
                foreach (WSRibbonTabSourceReference tabRef in workspaceToCloneFrom.WorkspaceRibbonRoot.WorkspaceTabs)
                {
                    WriteMessage("  INFO: WSRibTabSrcRef ElementID='" + ((CustomizationElement)tabRef).ElementID + "' TabId='" + tabRef.TabId + "'");
                }
                foreach (WorkspaceToolbar tabRef in workspaceToCloneFrom.WorkspaceToolbars)
                {
                    WriteMessage("  INFO: WSToolbar ElementID='" + ((CustomizationElement)tabRef).ElementID + "' ToolbarId='" + tabRef.ToolbarId + "'");
                }
                foreach (WorkspacePopMenu tabRef in workspaceToCloneFrom.WorkspacePopMenus)
                {
                    WriteMessage("  INFO: WSPopMenu ElementID='" + ((CustomizationElement)tabRef).ElementID + "' PopMenuID='" + tabRef.PopMenuID + "'");
                }

                WriteMessage("\nINFO: Basis (" + wsBase.Name + ") (to be integrated into Cloned CUI)");
                foreach (WSRibbonTabSourceReference tabRef in wsBase_ribbonRoot.WorkspaceTabs)
                {
                    WriteMessage("  INFO: WSRibTabSrcRef ElementID='" + ((CustomizationElement)tabRef).ElementID + "' TabId='" + tabRef.TabId + "'");
                }
                foreach (WorkspaceToolbar tabRef in wsBase.WorkspaceToolbars)
                {
                    WriteMessage("  INFO: WSToolbar ElementID='" + ((CustomizationElement)tabRef).ElementID + "' ToolbarId='" + tabRef.ToolbarId + "'");
                }
                foreach (WorkspacePopMenu tabRef in wsBase.WorkspacePopMenus)
                {
                    WriteMessage("  INFO: WSPopMenu ElementID='" + ((CustomizationElement)tabRef).ElementID + "' PopMenuID='" + tabRef.PopMenuID + "'");
                }

                WriteMessage("\nINFO: Cloned CUI (" + wsClone.Name + ") before copying");
                foreach (WSRibbonTabSourceReference tabRef in wsClone_ribbonRoot.WorkspaceTabs)
                {
                    WriteMessage("  INFO: WSRibTabSrcRef ElementID='" + ((CustomizationElement)tabRef).ElementID + "' TabId='" + tabRef.TabId + "'");
                }
                foreach (WorkspaceToolbar tabRef in wsClone.WorkspaceToolbars)
                {
                    WriteMessage("  INFO: WSToolbar ElementID='" + ((CustomizationElement)tabRef).ElementID + "' ToolbarId='" + tabRef.ToolbarId + "'");
                }
                foreach (WorkspacePopMenu tabRef in wsClone.WorkspacePopMenus)
                {
                    WriteMessage("  INFO: WSPopMenu ElementID='" + ((CustomizationElement)tabRef).ElementID + "' PopMenuID='" + tabRef.PopMenuID + "'");
                }


                WriteMessage("\nCopying WSRibbonRoot...");
                // Copies the base workspace's ribbon root into the clone's; the after-copy dump
                // below shows the result.
                wsClone_ribbonRoot.CopyFrom(wsBase_ribbonRoot);

                WriteMessage("\nINFO: Cloned CUI (" + wsClone.Name + ") after copying");
                foreach (WSRibbonTabSourceReference tabRef in wsClone_ribbonRoot.WorkspaceTabs)
                {
                    WriteMessage("  INFO: WSRibTabSrcRef ElementID='" + ((CustomizationElement)tabRef).ElementID + "' TabId='" + tabRef.TabId + "'");
                }
                foreach (WorkspaceToolbar tabRef in wsClone.WorkspaceToolbars)
                {
                    WriteMessage("  INFO: WSToolbar ElementID='" + ((CustomizationElement)tabRef).ElementID + "' ToolbarId='" + tabRef.ToolbarId + "'");
                }
                foreach (WorkspacePopMenu tabRef in wsClone.WorkspacePopMenus)
                {
                    WriteMessage("  INFO: WSPopMenu ElementID='" + ((CustomizationElement)tabRef).ElementID + "' PopMenuID='" + tabRef.PopMenuID + "'");
                }



                WriteMessage("\nINFO: WS Toolbars\n");

                // Toolbars are not copied into the workspace with this name; menus and the quick
                // access toolbar below still are.
                if (wsClone.Name == "SOFiCAD")
                {
                    WriteMessage("  Skipping because of pure ribbon workspace 'SOFiCAD'.");
                }
                else
                {

                    WorkspaceToolbarCollection baseCollection = wsBase.WorkspaceToolbars;
                    WorkspaceToolbarCollection cloneCollection = wsClone.WorkspaceToolbars;

                    foreach (WorkspaceToolbar toolbar in baseCollection)
                    {

                        // Contains is checked before and after Add, so an Add that leaves the
                        // toolbar absent is logged as an error instead of ADDED.
                        if (!cloneCollection.Contains(toolbar))
                        {
                            cloneCollection.Add(toolbar);
                            if (!cloneCollection.Contains(toolbar))
                            {
                                WriteMessage("  ERROR: WorkspaceToolbar '" + ((CustomizationElement)toolbar).ElementID + "' (" + toolbar.ToolbarId + ") could be added");
                            }
                            else
                            {
                                WriteMessage("  ADDED: WorkspaceToolbar '" + ((CustomizationElement)toolbar).ElementID + "' (" + toolbar.ToolbarId + ")");
                            }
                        }
                        else
                        {
                            WriteMessage("  OK: WorkspaceToolbar '" + ((CustomizationElement)toolbar).ElementID + "' (" + toolbar.ToolbarId + ")");
                        }
                    }
                    // undocking stuff cannot be cloned - but its add-by-value! So no need to copy undockle back.

                }
                WriteMessage("\nINFO: WS Menus\n");
                WorkspacePopMenuCollection popMenuBaseCollection = wsBase.WorkspacePopMenus;
                WorkspacePopMenuCollection popMenuCloneCollection = wsClone.WorkspacePopMenus;
                // Menu references from the base are added when missing, without the second check
                // used for toolbars.
                foreach (WorkspacePopMenu popMenu in popMenuBaseCollection)
                {
                    if (!popMenuCloneCollection.Contains(popMenu))
                    {
                        popMenuCloneCollection.Add(popMenu);
                        WriteMessage("  ADDED: WSPopMenu '" + ((CustomizationElement)popMenu).ElementID + "' (" + popMenu.PopMenuID + ")");
                    }
                    else
                    {
                        WriteMessage("  SKIPPED: WSPopMenu '" + ((CustomizationElement)popMenu).ElementID + "' (" + popMenu.PopMenuID + ")");
                    }
                }

                //-----------------------------------------------------
                // QuickAccessToolbar
                WriteMessage("\nINFO: WorkspaceQuickAccessToolbar\n");
                // Replaces the clone's quick access toolbar with a Clone of the base workspace's
                // one.
                wsClone.WorkspaceQuickAccessToolbar = wsBase.WorkspaceQuickAccessToolbar.Clone();

                return true;
            }
            catch (System.Exception e)
            {
                WriteMessage("SOFCLONECUIX: AutoCAD exception:" + e.Message);
                return false;
            }


        } //cloneWorkSpace


        /// <summary>
        /// Single funnel for every message of this class.
        /// </summary>
        private void WriteMessage(string strLogText)
        {
          Utils.WriteMessage(strLogText);
        }

        /// <summary>
        /// Collects all workspace names into a StringCollection
        /// </summary>
        public void getWrkSpaceNames(string strCUIXFile, StringCollection AllWorkspaces)
        {
            CustomizationSection cuiCloneFrom = new CustomizationSection(strCUIXFile);

            try
            {
                WorkspaceCollection WorkspaceList = cuiCloneFrom.Workspaces; // Workspace List

                // An empty workspace list logs an error and leaves the collection unchanged.
                if (WorkspaceList.Count <= 0)
                {
                    WriteMessage("ERROR: There are no Workspaces in this cuix File: '" + strCUIXFile + "'");
                    return;
                }
                else
                {
                    for (int i = 0; i < WorkspaceList.Count; i++)
                    {
                        AllWorkspaces.Add(WorkspaceList[i].Name);
                    }
                }
            }
            catch (System.Exception er)
            {
                WriteMessage(er.Message);
            }//try
        }//getWrkSpaceNames

    }
}
