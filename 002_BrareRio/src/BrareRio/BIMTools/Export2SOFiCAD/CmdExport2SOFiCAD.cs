/*
 * Registers a ribbon button and runs the command behind it, which checks the active document and
 * then hands the export to a modal dialog. OnStartup creates the panel and ties its button to
 * CmdExport2SOFiCAD by assembly path and full type name. When the button is clicked, subExecute
 * rejects an unsaved project or a non-sheet active view with a localized message. It then builds
 * ExportDWGData from the command data and maps the dialog's result onto Revit's Result.
 */
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.BIMTools.Export2SOFiCAD
{
    /// <summary>
    /// Exports the active sheet of a saved project through ExportWithViewsForm.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdExport2SOFiCAD : ExternalCommandBase
    {
        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            ResourceProvider resMgr = new ResourceProvider("BrareRio.BIMTools.Export2SOFiCAD.Properties.Resources", typeof(CmdExport2SOFiCAD).Assembly);
            // An empty PathName means the project was never saved, and the export needs a saved
            // file, so it stops here with Failed and the localized text in message.
            if (RevitDocument.PathName.Length == 0)
            {
                message = resMgr.GetString("Current_project_has_not_been_saved_yet");
                return Result.Failed;
            }
            // Only a sheet can be exported; any other active view, a floor plan for example, fails
            // with NO_SHEET.
            if (!(RevitDocument.ActiveView is ViewSheet))
            {
                message = resMgr.GetString("NO_SHEET");
                return Result.Failed;
            }
            LanguageType lt = revit.Application.Application.Language;
            ExportDWGData data = new ExportDWGData(revit, resMgr, lt);
            using (ExportWithViewsForm form = new ExportWithViewsForm(data, false, resMgr, lt))
            {
                // OK maps to Succeeded and Cancel to Cancelled; any other result, such as Abort or
                // Retry, ends as Failed with message left empty.
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                    return Result.Succeeded;
                if (result == DialogResult.Cancel)
                    return Result.Cancelled;
                return Result.Failed;
            }
        }
    }

    /// <summary>
    /// Adds the export button to the ribbon and copies the layer files to the user data cache.
    /// </summary>
    public class Export2SOFiCADApplication : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            string assembly = typeof(CmdExport2SOFiCAD).Assembly.Location;
            RibbonPanel panel = application.CreateRibbonPanel("SOFiCAD");
            // The button finds its command by this assembly's path and the full type name, so the
            // class must stay public and keep its name.
            panel.AddItem(new PushButtonData("Export2SOFiCAD", "Export to SOFiCAD", assembly, typeof(CmdExport2SOFiCAD).FullName));
            // The panel is also recorded in the shared Application's RibbonPanels, whose last
            // entry RevitHost prints.
            Application.instance().RibbonPanels.Add(panel);
            new UserDataCache(Path.GetDirectoryName(assembly) + "\\").CheckAndCopy();
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
