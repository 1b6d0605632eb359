// Stand-in for AutoCAD: a customization file, loaded from and saved to the stand-in's plain XML
// form (see README), with lookup, cloning and change tracking on the in-memory model.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.Customization
{
    [XmlRoot("Customization")]
    public class CustomizationSection
    {
        readonly string m_fileName;
        string m_savedXml;

        CustomizationSection()
        {
        }

        public CustomizationSection(string fileName)
        {
            m_fileName = fileName;
            var loaded = XmlForm.Read<CustomizationSection>(File.ReadAllText(fileName));
            PartialCuiFiles.AddRange(loaded.PartialCuiFiles);
            MenuGroup = loaded.MenuGroup;
            Workspaces.AddRange(loaded.Workspaces);
            m_savedXml = XmlForm.Write(this);
        }

        [XmlElement("PartialCuiFile")]
        public List<string> PartialCuiFiles { get; } = new List<string>();

        public MenuGroup MenuGroup { get; set; } = new MenuGroup();

        [XmlElement("Workspace")]
        public WorkspaceCollection Workspaces { get; } = new WorkspaceCollection();

        public string MenuGroupName => MenuGroup.Name;

        /// <summary>
        /// True when the model differs from the file as it was loaded or last saved.
        /// </summary>
        public bool IsModified => XmlForm.Write(this) != m_savedXml;

        public bool Save()
        {
            string xml = XmlForm.Write(this);
            try
            {
                File.WriteAllText(m_fileName, xml + "\n");
            }
            catch (IOException)
            {
                return false;
            }
            m_savedXml = xml;
            return true;
        }

        /// <summary>
        /// Finds a toolbar, pop menu, quick access toolbar, ribbon element, macro or workspace by id.
        /// </summary>
        public CustomizationElement LookupElement(string elementId)
        {
            RibbonRoot ribbon = MenuGroup.RibbonRoot;
            return MenuGroup.Toolbars.Cast<CustomizationElement>().Concat(MenuGroup.PopMenus)
                .Concat(MenuGroup.QuickAccessToolbars).Concat(ribbon.RibbonPanelSources)
                .Concat(ribbon.RibbonTabSources).Concat(ribbon.RibbonTabSelectors)
                .Concat(MenuGroup.MacroGroups.SelectMany(g => g.MenuMacros)).Concat(Workspaces)
                .FirstOrDefault(e => e.ElementID == elementId);
        }

        public QuickAccessToolbar getQuickAccessToolbar(string elementId)
        {
            return LookupElement(elementId) as QuickAccessToolbar;
        }

        public MenuMacro FindMenuMacro(string elementId)
        {
            return LookupElement(elementId) as MenuMacro;
        }

        public Workspace getWorkspace(string name)
        {
            return Workspaces.Find(w => w.Name == name);
        }

        public MenuMacro CreateNewMenuMacro()
        {
            return new MenuMacro();
        }

        /// <summary>
        /// Copies a macro, from any file, for this file; with newId the copy gets an id of its own.
        /// The copy is not in a macro group until it is added to one.
        /// </summary>
        public MenuMacro CloneMenuMacro(MenuMacro macro, bool newId)
        {
            MenuMacro copy = XmlForm.Copy(macro);
            if (newId)
                copy.ElementID = XmlForm.NewId(macro.ElementID, id => LookupElement(id) != null);
            return copy;
        }

        // A file holds one menu group here, so the workspace pop menus need no group name to match.
        public WorkspacePopMenu FindWSPop(Workspace workspace, PopMenu popMenu, string menuGroupName)
        {
            return workspace.WorkspacePopMenus.Find(p => p.PopMenuID == popMenu.ElementID);
        }

        public WorkspacePopMenu CreateWSPop(Workspace workspace, PopMenu popMenu, string menuGroupName)
        {
            var wsPopMenu = new WorkspacePopMenu { PopMenuID = popMenu.ElementID };
            workspace.WorkspacePopMenus.Add(wsPopMenu);
            return wsPopMenu;
        }
    }
}
