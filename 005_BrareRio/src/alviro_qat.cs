/*
 * Adds a "BrareRio" flyout to the quick access toolbars of a customization (CUIX) file, on demand
 * through the ALVIROX_QAT command. The command asks for the file path, loads it and hands it to
 * SetupQuickAccessToolbar. For each distinct toolbar, that method first removes any existing
 * flyout and any macros with matching IDs, then creates and registers new ones. The file is saved
 * once, after the workspace loop. Text comes out in English when the stored language ID is 1 and
 * in German otherwise. Image and file lookups go through Utils.findfile_or, and progress is
 * written through Utils.WriteMessage.
 */
using System;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using System.IO;
using System.Collections.Specialized;

namespace BrareRio
{
	/// <summary>
	/// Registers the ALVIROX_QAT command and adds the BrareRio flyout to every distinct quick
	/// access toolbar in a customization file.
	/// </summary>
	public class alviro_qat
	{
		/// <summary>
		/// Set when the instance is created, so it refers to the document that was active at that
		/// moment.
		/// </summary>
		Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

		[CommandMethod("ALVIROX_QAT")]
		public void updateQuickAccessToolbar()
		{
			// AllowSpaces lets the user type a path that contains spaces. If the user enters
			// nothing, StringResult is empty and the command returns at once.
			string cuix = ed.GetString(new PromptStringOptions("CUIX file to modify: ") { AllowSpaces = true }).StringResult;
			if (cuix.Length == 0)
			{
				// The text does not start with "ERROR", so WriteMessage only writes it to the temp
				// log and does not echo it to the editor.
				Utils.WriteMessage($"[alvirox_qat] Nothing to do.\n");
				return;
			}
			Utils.WriteMessage($"updating QAT in file: {cuix}");

			// The CUIX is read here, and all later changes are made to this in-memory section
			// until Save writes it back.
			var cs = new Autodesk.AutoCAD.Customization.CustomizationSection(cuix);
			if (cs != null)
			{
				// An empty bitmap prefix makes every image fallback a bare file name, e.g.
				// "brarerio_16.bmp" when the support-path search fails.
				SetupQuickAccessToolbar(cs, "");
			}
		}

		/// <summary>
		/// Rebuilds the flyout and its macros for each workspace's quick access toolbar, then saves
		/// the section. It returns true whenever it returns. Errors are logged rather than reported
		/// through the return value.
		/// </summary>
		bool SetupQuickAccessToolbar(Autodesk.AutoCAD.Customization.CustomizationSection cs, string strPathToBitmaps)
		{
			try
			{
				// language ID and postfix from the registry
				var languageID = Utils.getLanguageId();

				// Only logged. The branches below test languageID directly: 1 gives English texts,
				// while 0 (automatic), 2 or any other value gives German.
				string lngPostfix = Utils.getLanguagePostfix();
				Utils.WriteMessage($"[qat] lngPostfix = {lngPostfix}");

				// Several workspaces can point to the same toolbar. Collecting the element IDs
				// makes each toolbar get rebuilt once per run instead of once per workspace.
				var qatIdsList = new StringCollection();
				for (int i = 0; i < cs.Workspaces.Count; i++)
				{
					var workspace = cs.Workspaces[i];

					var qat = cs.getQuickAccessToolbar(workspace.WorkspaceQuickAccessToolbar.ToolbarId);
					if (qat == null)
					{
						// A warning goes only to the log. The loop moves on to the next workspace.
						Utils.WriteMessage("WARNING: Could not retrieve QuickAccessToolbar!");
						continue;
					}

					// The second and later workspaces that share this toolbar are skipped here.
					if (qatIdsList.Contains(qat.ElementID))
						continue;

					Utils.WriteMessage($"[qat] qat toolbar id = {qat.ElementID}");
					qatIdsList.Add(qat.ElementID);

					// All macros below go into the first macro group. If the menu group has no
					// macro group, this index throws, and the outer catch stops the whole
					// workspace loop.
					Utils.WriteMessage($"[qat] MacroGroup = {cs.MenuGroup.MacroGroups[0].Name}");

					// create RibbonSplitButton:
					Autodesk.AutoCAD.Customization.RibbonSplitButton qatSplitButton = null;
					// The flyout is matched by its visible text, so renaming "BrareRio" here would
					// leave the old flyout in place next to a new one.
					foreach (Autodesk.AutoCAD.Customization.RibbonItem b in qat.RibbonItems)
					{
						// Only the first item with this text is picked up.
						if (b.Text == "BrareRio")
						{
							qatSplitButton = (Autodesk.AutoCAD.Customization.RibbonSplitButton)b;
							break;
						}
					}
					// Removing the old flyout means a new one is always built below. Children from
					// a previous run therefore do not pile up.
					if (qatSplitButton != null)
					{
						qat.RibbonItems.Remove(qatSplitButton);
						qatSplitButton = null;
					}
					if (qatSplitButton == null)
					{
						qatSplitButton = new Autodesk.AutoCAD.Customization.RibbonSplitButton(qat);
						qatSplitButton.Text = "BrareRio";
					}
					// findfile_or searches the AutoCAD support paths and falls back to the
					// prefixed name, which is a bare file name when called from the command.
					qatSplitButton.SmallImage = Utils.findfile_or("brarerio_16.bmp", strPathToBitmaps + "brarerio_16.bmp");
					qatSplitButton.LargeImage = Utils.findfile_or("brarerio_24.bmp", strPathToBitmaps + "brarerio_24.bmp");
					qatSplitButton.Behavior = Autodesk.AutoCAD.Customization.RibbonSplitButtonBehavior.FlyoutOnly;

					// check if images present
					if (File.Exists(qatSplitButton.SmallImage) == false)
						Utils.WriteMessage($"WARNING: Could not find image. {qatSplitButton.SmallImage}");
					if (File.Exists(qatSplitButton.LargeImage) == false)
						Utils.WriteMessage($"WARNING: Could not find image. {qatSplitButton.LargeImage}");

					// default style for button command
					qatSplitButton.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;

					// workaround for erroneous duplicate ids.
					foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
					{
						// Any macro left from an earlier run with this ID is removed before the
						// new one is added, so the group does not end up with two macros under one
						// ID. The loop breaks right after Remove so enumeration does not go on
						// over the changed collection; only the first match is removed.
						if (menu.ElementID == "ID_BRARERIO_WEBSITE")
						{
							Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
							cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
							break;
						}
					}

					// website
					var mm = cs.CreateNewMenuMacro();
					mm.ElementID = "ID_BRARERIO_WEBSITE";
					mm.macro.Name = (languageID == 1 ? "BrareRio Homepage" : "BrareRio Homepage");
					mm.macro.Command =
						languageID == 1
						? @"(command ""_browser"" ""http://www.vendor.example"") "
						: @"(command ""_browser"" ""http://www.vendor-de.example"") ";
					mm.macro.HelpString =
						languageID == 1
						? "Open BrareRio Website in default browser"
						: @"Öffnet die BrareRio Homepage im Standardbrowser ...";
					mm.macro.SmallImage = Utils.findfile_or("brarerio_16.bmp", strPathToBitmaps + "brarerio_16.bmp");
					mm.macro.LargeImage = Utils.findfile_or("brarerio_24.bmp", strPathToBitmaps + "brarerio_24.bmp");
					// The macro must be in the group under this ID, because the button below
					// refers to it only by MacroID.
					cs.MenuGroup.MacroGroups[0].AddMacro(mm);

					// RibbonCommandButton is added to
					var rcb = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
					rcb.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
					rcb.MacroID = mm.ElementID;
					qatSplitButton.Items.Add(rcb);

					// Diagnosis: workaround for erroneous duplicate ids.
					foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
					{
						if (menu.ElementID == "ID_BRARERIO_DIAGNOSIS")
						{
							Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
							cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
							break;
						}
					}

					// ID STRING,             NAME, MACRO, HELPSTRING
					var mmDiagnosis = new Autodesk.AutoCAD.Customization.MenuMacro("ID_BRARERIO_DIAGNOSIS",
						languageID == 1 ? "Diagnosis" : "Diagnose",
						"(load \"diagnose\")",
						languageID == 1 ? "Open BrareRio Diagnosis Tool" : @"Öffnet das Programm BrareRio Diagnose ...",
						Utils.findfile_or("16_diagnose.png", strPathToBitmaps + "16_diagnose.png"),
						Utils.findfile_or("32_diagnose.png", strPathToBitmaps + "32_diagnose.png")
						);
					// Same pattern as the website entry: remove the stale ID, register the macro,
					// then link a large-with-text button to it by ID.
					cs.MenuGroup.MacroGroups[0].AddMacro(mmDiagnosis);
					var rcbDiagnosis = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
					rcbDiagnosis.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
					rcbDiagnosis.MacroID = mmDiagnosis.ElementID;
					qatSplitButton.Items.Add(rcbDiagnosis);

					// Hotline: workaround for erroneous duplicate ids.
					foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
					{
						if (menu.ElementID == "ID_BRARERIO_HOTLINE_WIZARD")
						{
							Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
							cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
							break;
						}
					}

					// ID STRING,             NAME, MACRO, HELPSTRING
					var mmHotlineWizard = new Autodesk.AutoCAD.Customization.MenuMacro("ID_BRARERIO_HOTLINE_WIZARD",
						"BrareRio Support Wizard",
						"elbenor_base_hotlinewizard ",  // NOTE no command aliases outside!!
						languageID == 1 ? "Open BrareRio Support Wizard" : @"Öffnet den BrareRio Support Wizard ...",
						Utils.findfile_or("16_hotline.bmp", strPathToBitmaps + "16_hotline.bmp"),
						Utils.findfile_or("32_hotline.bmp", strPathToBitmaps + "32_hotline.bmp")
						);
					cs.MenuGroup.MacroGroups[0].AddMacro(mmHotlineWizard);
					var rcbHotlineWizard = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
					rcbHotlineWizard.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
					rcbHotlineWizard.MacroID = mmHotlineWizard.ElementID;
					qatSplitButton.Items.Add(rcbHotlineWizard);

					// FAQ: workaround for erroneous duplicate ids.
					foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
					{
						if (menu.ElementID == "ID_BRARERIO_FAQ")
						{
							Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
							cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
							break;
						}
					}

					// ID STRING,             NAME, MACRO, HELPSTRING
					var mmELBENORNetwork = new Autodesk.AutoCAD.Customization.MenuMacro("ID_BRARERIO_FAQ",
						"BrareRio Frequently Asked Questions",
						"(command \"_browser\" \"http://www.vendor-de.example/support/online-login/\") ",
						languageID == 1 ? "Open BrareRio Frequently Asked Questions website" : @"Öffnet die BrareRio Frequently Asked Questions Website...",
						Utils.findfile_or("16_faq.bmp", strPathToBitmaps + "16_faq.bmp"),
						Utils.findfile_or("32_faq.bmp", strPathToBitmaps + "32_faq.bmp")
						);
					cs.MenuGroup.MacroGroups[0].AddMacro(mmELBENORNetwork);
					var rcbELBENORNetwork = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
					rcbELBENORNetwork.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
					rcbELBENORNetwork.MacroID = mmELBENORNetwork.ElementID;
					qatSplitButton.Items.Add(rcbELBENORNetwork);

					// Infoportal: workaround for erroneous duplicate ids.
					foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
					{
						if (menu.ElementID == "ID_BRARERIO_INFOPORTAL")
						{
							Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
							cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
							break;
						}
					}

					// ID STRING,             NAME, MACRO, HELPSTRING
					var mmInfoportal = new Autodesk.AutoCAD.Customization.MenuMacro("ID_BRARERIO_INFOPORTAL",
						languageID == 1 ? "BrareRio Info Portal" : "BrareRio Infoportal",
						"(command \"_browser\" \"http://www.vendor-de.example/infoportal\") ",
						languageID == 1 ? "Open BrareRio Info Portal" : @"Öffnet das BrareRio Infoportal...",
						Utils.findfile_or("16_infoportal.bmp", strPathToBitmaps + "16_infoportal.bmp"),
						Utils.findfile_or("32_infoportal.bmp", strPathToBitmaps + "32_infoportal.bmp")
						);
					cs.MenuGroup.MacroGroups[0].AddMacro(mmInfoportal);
					var rcbInfoportal = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
					rcbInfoportal.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
					rcbInfoportal.MacroID = mmInfoportal.ElementID;
					qatSplitButton.Items.Add(rcbInfoportal);

					// RibbonSeparator
					qatSplitButton.Items.Add(new Autodesk.AutoCAD.Customization.RibbonSeparator(qatSplitButton));

					// User Settings

					// ID STRING,             NAME, MACRO, HELPSTRING
					foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
					{
						if (menu.ElementID == "ID_BRARERIO_SETTINGS_USER")
						{
							Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
							cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
							break;
						}
					}
					// Same remove-then-add pattern, using the ID ID_BRARERIO_SETTINGS_USER.
					var mmUser = new Autodesk.AutoCAD.Customization.MenuMacro("ID_BRARERIO_SETTINGS_USER",
						languageID == 1 ? "User Options" : "Anwenderoptionen",
						"ELBENOR_BASE_SETTINGS_USER",
						languageID == 1 ? "User settings like display settings for the sidebar" : @"Öffnet die Dialogbox Anwenderoptionen. Hier können einige allgemeine Voreinstellungen definiert werden die global für den Anwender gelten.",
						Utils.findfile_or("settings_user_16.bmp", strPathToBitmaps + "settings_user_16.bmp"),
						Utils.findfile_or("settings_user_32.bmp", strPathToBitmaps + "settings_user_32.bmp")
						);
					cs.MenuGroup.MacroGroups[0].AddMacro(mmUser);
					var rcbUser = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
					rcbUser.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
					rcbUser.MacroID = mmUser.ElementID;
					qatSplitButton.Items.Add(rcbUser);

					// An empty default makes findfile_or return "" when the file is missing,
					// including when the search throws. So Length > 0 means the file was found.
					// The project-options entry is added only if either of the two files is on the
					// support paths.
					if ((Utils.findfile_or("sofiplus.htm", "").Length > 0) || (Utils.findfile_or("sofiplus-x.htm", "").Length > 0))
					{
						foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
						{
							if (menu.ElementID == "ID_BRARERIO_SETTINGS_PROJECT")
							{
								Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
								cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
								break;
							}
						}
						// ID STRING,             NAME, MACRO, HELPSTRING
						var mmProject = new Autodesk.AutoCAD.Customization.MenuMacro("ID_BRARERIO_SETTINGS_PROJECT",
							languageID == 1 ? "Project Options" : "Projektoptionen",
							"ELBENOR_BASE_SETTINGS_PROJECT",
							languageID == 1 ? "Project settings like dynamic dimensioning, automatic checks of finite elements, ..." : @"Öffnet die Dialogbox Projektoptionen. Hier können einige allgemeine Projektvoreinstellungen definiert werden wie z.B. die Punktgröße, welche die Größe der in SOFiPLUS(-X) dargestellten FE Knoten beschreibt.",
							Utils.findfile_or("settings_16.bmp", strPathToBitmaps + "settings_16.bmp"),
							Utils.findfile_or("settings_32.bmp", strPathToBitmaps + "settings_32.bmp")
							);
						cs.MenuGroup.MacroGroups[0].AddMacro(mmProject);
						var rcbProject = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
						rcbProject.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
						rcbProject.MacroID = mmProject.ElementID;
						qatSplitButton.Items.Add(rcbProject);
					}

					// This second separator is added whether or not the project entry was created,
					// so the manuals and logfiles entries always come after it.
					qatSplitButton.Items.Add(
						new Autodesk.AutoCAD.Customization.RibbonSeparator(qatSplitButton));

					{
						// manuals

						foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
						{
							if (menu.ElementID == "ID_BRARERIO_MANUALS")
							{
								Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
								cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
								break;
							}
						}
						// ID STRING,             NAME, MACRO, HELPSTRING
						var mmManuals = new Autodesk.AutoCAD.Customization.MenuMacro("ID_BRARERIO_MANUALS",
							languageID == 1 ? "Open manuals ..." : "Handbücher anzeigen ...",
							"ELBENOR_BASE_SHOW_MANUALS",
							languageID == 1 ? "Open manual from a list of available manuals." : @"Öffnet die Liste der verfügbaren Handbücher.",
							Utils.findfile_or("manual_small.bmp", "manual_small.bmp"),
							Utils.findfile_or("manual_large.bmp", "manual_large.bmp")
							);
						cs.MenuGroup.MacroGroups[0].AddMacro(mmManuals);
						var rcbManuals = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
						rcbManuals.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
						rcbManuals.MacroID = mmManuals.ElementID;
						qatSplitButton.Items.Add(rcbManuals);
					}
					{
						// logfiles

						foreach (Autodesk.AutoCAD.Customization.MenuMacro menu in cs.MenuGroup.MacroGroups[0].MenuMacros)
						{
							if (menu.ElementID == "ID_BRARERIO_LOGFILES")
							{
								Utils.WriteMessage($"Found + Erase: {menu.ElementID}");
								cs.MenuGroup.MacroGroups[0].MenuMacros.Remove(menu);
								break;
							}
						}
						// ID STRING,             NAME, MACRO, HELPSTRING
						var mmLogfiles = new Autodesk.AutoCAD.Customization.MenuMacro("ID_BRARERIO_LOGFILES",
							languageID == 1 ? "Open log files ..." : "Logdateien anzeigen ...",
							"ELBENOR_BASE_SHOW_LOGFILES",
							languageID == 1 ? "Open log file from a list of available log files." : @"Öffnet die Liste der verfügbaren Logdateien.",
							Utils.findfile_or("logfile_small.bmp", "logfile_small.bmp"),
							Utils.findfile_or("logfile_large.bmp", "logfile_large.bmp")
							);
						cs.MenuGroup.MacroGroups[0].AddMacro(mmLogfiles);
						var rcbLogfiles = new Autodesk.AutoCAD.Customization.RibbonCommandButton(qatSplitButton);
						rcbLogfiles.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
						rcbLogfiles.MacroID = mmLogfiles.ElementID;
						qatSplitButton.Items.Add(rcbLogfiles);
					}

					Utils.WriteMessage($"[qat] adding split button.");
					// The flyout is attached to the toolbar only after all its children exist. An
					// exception before this line leaves the toolbar with no BrareRio flyout,
					// because the old one was already removed.
					qat.RibbonItems.Add(qatSplitButton);
				}
			}
			catch (Exception ex)
			{
				// The "ERROR" prefix makes WriteMessage echo this line to the editor as well as to
				// the log. The toolbars already processed keep their changes, and the Save below
				// still runs.
				Utils.WriteMessage($"ERROR: Error while updating Quick Access Toolbar: {ex.Message}");
			}

			// There is a single Save for all toolbars. A failure is logged with the ERROR prefix,
			// so the user sees it in the editor.
			if (cs.Save() == false)
				Utils.WriteMessage("ERROR: [qat] failed to save CUIX.");

			Utils.WriteMessage("[qat] done.");

			return true;
		}

		/// <summary>
		/// Adds one flyout entry that opens a log file through _BROWSER, but only when FindFile
		/// locates the file on the search paths. Errors are logged as warnings, which go only to
		/// the log file.
		/// </summary>
		private void addQuickAccessButtonForLogFile(Autodesk.AutoCAD.Customization.RibbonSplitButton split,
			Autodesk.AutoCAD.Customization.MacroGroup macroGroup,
			string logfile,
			string programName)
		{
			try
			{
				// we assume that the file has been copied already into the temp directory and that such directory
				// is included in searchpaths - so we just look it up!
				// ACAD command '_BROWSER' we need the path prefix anyways - so this seems to be the safest way...
				string foundLogfile = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.FindFile(logfile, null,
					Autodesk.AutoCAD.DatabaseServices.FindFileHint.Default);
				// Example: "calc.log" becomes the ID "ID_BRARERIO_HTM_CALC".
				string macroName = "ID_BRARERIO_HTM_" + System.IO.Path.GetFileNameWithoutExtension(logfile).ToUpper();

				// Nothing is added when the search result is empty, so a missing log file leaves
				// the flyout unchanged.
				if (foundLogfile.Length > 0)
				{
					// A backslash starts an escape sequence inside an AutoLISP string. Forward
					// slashes keep the path intact inside the (command ...) expression built
					// below.
					foundLogfile = foundLogfile.Replace('\\', '/');
					// ID STRING,         NAME,               MACRO,             HELPSTRING
					var mm = new Autodesk.AutoCAD.Customization.MenuMacro(macroName, programName + " Log File",
							"(command \"_browser\" \"" + foundLogfile + "\")",
							"Open " + programName + " Log File",
							Utils.findfile_or("logfile_small.bmp", "logfile_small.bmp"),
							Utils.findfile_or("logfile_large.bmp", "logfile_large.bmp"));

					macroGroup.AddMacro(mm);

					var rcb = new Autodesk.AutoCAD.Customization.RibbonCommandButton(split);
					rcb.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
					// This uses the same derived ID as the macro registered just above, which
					// links the button to that macro.
					rcb.MacroID = macroName;
					split.Items.Add(rcb);
				}
			}
			catch (Exception ex)
			{
				Utils.WriteMessage("WARNING: addQuickAccessButtonForLogFile: " + ex.Message);
			}
		}

		/// <summary>
		/// Adds one flyout entry for a help file named after the base name plus "_0.chm", but only
		/// when FindFile finds that file. The search passes the working database instead of null.
		/// </summary>
		private void addQuickAccessButtonForCHM(Autodesk.AutoCAD.Customization.RibbonSplitButton split,
				Autodesk.AutoCAD.Customization.MacroGroup macroGroup,
				string chmBaseName,
				string programName)
		{
			try
			{
				string chmFileName = chmBaseName + "_0.chm";
				string foundCHM = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.FindFile(chmFileName, Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase,
					Autodesk.AutoCAD.DatabaseServices.FindFileHint.Default);
				// Example: base name "calc" gives the ID "ID_BRARERIO_CHM_CALC" and the file
				// "calc_0.chm".
				string macroName = "ID_BRARERIO_CHM_" + chmBaseName.ToUpper();

				// The macro passes only the bare file name to c:openchmhelp, not the path FindFile
				// found, so the CHM is located again when the button runs.
				if (foundCHM.Length > 0)
				{
					// ID STRING,      NAME,                MACRO,                  HELPSTRING
					var mm = new Autodesk.AutoCAD.Customization.MenuMacro(macroName, programName + " Manual",
								"(c:openchmhelp \"" + chmFileName + "\")",
								"Open " + programName + " Manual",
								Utils.findfile_or("manual_small.bmp", "manual_small.bmp"),
								Utils.findfile_or("manual_large.bmp", "manual_large.bmp"));

					macroGroup.AddMacro(mm);

					var rcb = new Autodesk.AutoCAD.Customization.RibbonCommandButton(split);
					rcb.ButtonStyle = Autodesk.AutoCAD.Customization.RibbonButtonStyle.LargeWithText;
					rcb.MacroID = macroName;
					split.Items.Add(rcb);
				}
			}
			catch (Exception ex)
			{
				// Only a warning is logged, so a failure here does not reach the editor and does
				// not stop the caller.
				Utils.WriteMessage("WARNING: addQuickAccessButtonForCHM: " + ex.Message);
			}
		}
	}
}
