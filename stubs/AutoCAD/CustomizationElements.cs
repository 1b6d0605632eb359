// Stand-in for AutoCAD: the elements of a customization file (menu group, macros, toolbars, pop
// menus, quick access toolbars, ribbon sources, tab selectors and workspaces) and their collections.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.Customization
{
    public class CustomizationElement
    {
        [XmlAttribute]
        public string ElementID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }

    public class AliasCollection : List<string>
    {
    }

    public enum ContainerCloneAction
    {
        CreateNew
    }

    /// <summary>
    /// Elements of one kind. Elements are matched by id, and a clone always gets a new id.
    /// </summary>
    public class ElementCollection<T> : List<T> where T : CustomizationElement
    {
        public new int IndexOf(T element)
        {
            return FindIndex(e => e.ElementID == element.ElementID);
        }

        /// <summary>
        /// Inserts a copy of element, from any file, after position and returns it.
        /// </summary>
        public T Clone(T element, T position)
        {
            T copy = XmlForm.Copy(element);
            copy.ElementID = XmlForm.NewId(element.ElementID, id => Exists(e => e.ElementID == id));
            Insert(IndexOf(position) + 1, copy);
            return copy;
        }

        public T Clone(T element, T position, ref ContainerCloneAction action)
        {
            return Clone(element, position);
        }
    }

    public class MenuGroup
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("MacroGroup")]
        public List<MacroGroup> MacroGroups { get; } = new List<MacroGroup>();

        [XmlElement("Toolbar")]
        public ElementCollection<Toolbar> Toolbars { get; } = new ElementCollection<Toolbar>();

        [XmlElement("PopMenu")]
        public ElementCollection<PopMenu> PopMenus { get; } = new ElementCollection<PopMenu>();

        [XmlElement("QuickAccessToolbar")]
        public List<QuickAccessToolbar> QuickAccessToolbars { get; } = new List<QuickAccessToolbar>();

        [XmlElement("LspFile")]
        public List<string> LspFiles { get; } = new List<string>();

        public RibbonRoot RibbonRoot { get; set; } = new RibbonRoot();
    }

    public class MacroGroup
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("MenuMacro")]
        public List<MenuMacro> MenuMacros { get; } = new List<MenuMacro>();

        public void AddMacro(MenuMacro macro)
        {
            MenuMacros.Add(macro);
        }
    }

    public class MenuMacro : CustomizationElement
    {
        public MenuMacro()
        {
        }

        public MenuMacro(string elementId, string name, string command, string helpString, string smallImage, string largeImage)
        {
            ElementID = elementId;
            macro = new Macro { Name = name, Command = command, HelpString = helpString, SmallImage = smallImage, LargeImage = largeImage };
        }

        public Macro macro { get; set; } = new Macro();
    }

    public class Macro
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Command { get; set; }

        [XmlAttribute]
        public string HelpString { get; set; }

        [XmlAttribute]
        public string SmallImage { get; set; }

        [XmlAttribute]
        public string LargeImage { get; set; }
    }

    public class Toolbar : CustomizationElement
    {
        [XmlElement("Alias")]
        public AliasCollection Aliases { get; } = new AliasCollection();
    }

    public class PopMenu : CustomizationElement
    {
        [XmlElement("Alias")]
        public AliasCollection Aliases { get; } = new AliasCollection();
    }

    public class QuickAccessToolbar : CustomizationElement
    {
        [XmlElement("RibbonSplitButton", typeof(RibbonSplitButton))]
        [XmlElement("RibbonCommandButton", typeof(RibbonCommandButton))]
        [XmlElement("RibbonSeparator", typeof(RibbonSeparator))]
        public List<RibbonItem> RibbonItems { get; } = new List<RibbonItem>();
    }

    /// <summary>
    /// Only LargeWithText is defined in this stub, while AutoCAD's RibbonButtonStyle also has other
    /// styles, such as the small button styles.
    /// </summary>
    public enum RibbonButtonStyle
    {
        LargeWithText
    }

    /// <summary>
    /// Only FlyoutOnly is defined in this stub, while AutoCAD's RibbonSplitButtonBehavior has
    /// further behaviors for how the split button acts.
    /// </summary>
    public enum RibbonSplitButtonBehavior
    {
        FlyoutOnly
    }

    /// <summary>
    /// An item of a ribbon or quick access toolbar. The parent given to a constructor does not
    /// take the item; the caller adds it to the parent's items.
    /// </summary>
    public class RibbonItem : CustomizationElement
    {
        [XmlAttribute]
        public string Text { get; set; }
    }

    public class RibbonSplitButton : RibbonItem
    {
        RibbonSplitButton()
        {
        }

        public RibbonSplitButton(CustomizationElement parent)
        {
        }

        [XmlAttribute]
        public string SmallImage { get; set; }

        [XmlAttribute]
        public string LargeImage { get; set; }

        [XmlAttribute]
        public RibbonSplitButtonBehavior Behavior { get; set; }

        [XmlAttribute]
        public RibbonButtonStyle ButtonStyle { get; set; }

        [XmlElement("RibbonCommandButton", typeof(RibbonCommandButton))]
        [XmlElement("RibbonSeparator", typeof(RibbonSeparator))]
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonCommandButton : RibbonItem
    {
        RibbonCommandButton()
        {
        }

        public RibbonCommandButton(CustomizationElement parent)
        {
        }

        [XmlAttribute]
        public RibbonButtonStyle ButtonStyle { get; set; }

        [XmlAttribute]
        public string MacroID { get; set; }
    }

    public class RibbonSeparator : RibbonItem
    {
        RibbonSeparator()
        {
        }

        public RibbonSeparator(CustomizationElement parent)
        {
        }
    }

    public class RibbonRoot
    {
        [XmlElement("RibbonPanelSource")]
        public RibbonPanelSourceCollection RibbonPanelSources { get; } = new RibbonPanelSourceCollection();

        [XmlElement("RibbonTabSource")]
        public RibbonTabSourceCollection RibbonTabSources { get; } = new RibbonTabSourceCollection();

        [XmlElement("RibbonTabSelector")]
        public RibbonTabSelectorCollection RibbonTabSelectors { get; } = new RibbonTabSelectorCollection();
    }

    public class RibbonPanelSource : CustomizationElement
    {
    }

    public class RibbonPanelSourceCollection : ElementCollection<RibbonPanelSource>
    {
    }

    public class RibbonTabSource : CustomizationElement
    {
        [XmlElement("Alias")]
        public AliasCollection Aliases { get; } = new AliasCollection();
    }

    public class RibbonTabSourceCollection : ElementCollection<RibbonTabSource>
    {
    }

    /// <summary>
    /// A contextual-tab rule and the ids of the tabs it shows.
    /// </summary>
    public class RibbonTabSelector : CustomizationElement
    {
        [XmlAttribute]
        public string Rule { get; set; }

        [XmlElement("Tab")]
        public string[] Tabs { get; set; } = new string[0];

        public void Append(string tabId)
        {
            Tabs = Tabs.Concat(new[] { tabId }).ToArray();
        }

        public void Remove(string tabId)
        {
            Tabs = Tabs.Where(t => t != tabId).ToArray();
        }
    }

    public class RibbonTabSelectorCollection : ElementCollection<RibbonTabSelector>
    {
    }

    public enum MenuBarToggle
    {
        ShowMenu,
        HideMenu
    }

    public class Workspace : CustomizationElement
    {
        [XmlAttribute]
        public MenuBarToggle MenuBar { get; set; }

        public WorkspaceQuickAccessToolbar WorkspaceQuickAccessToolbar { get; set; } = new WorkspaceQuickAccessToolbar();

        public WSRibbonRoot WorkspaceRibbonRoot { get; set; } = new WSRibbonRoot();

        [XmlElement("WorkspaceToolbar")]
        public WorkspaceToolbarCollection WorkspaceToolbars { get; } = new WorkspaceToolbarCollection();

        [XmlElement("WorkspacePopMenu")]
        public WorkspacePopMenuCollection WorkspacePopMenus { get; } = new WorkspacePopMenuCollection();
    }

    public class WorkspaceCollection : ElementCollection<Workspace>
    {
        public int IndexOfWorkspaceName(string name)
        {
            return FindIndex(w => w.Name == name);
        }
    }

    public class WorkspaceQuickAccessToolbar
    {
        [XmlAttribute]
        public string ToolbarId { get; set; }

        public WorkspaceQuickAccessToolbar Clone()
        {
            return (WorkspaceQuickAccessToolbar)MemberwiseClone();
        }
    }

    /// <summary>
    /// The tabs that a workspace's ribbon shows.
    /// </summary>
    public class WSRibbonRoot
    {
        [XmlElement("WorkspaceTab")]
        public List<WSRibbonTabSourceReference> WorkspaceTabs { get; } = new List<WSRibbonTabSourceReference>();

        public void CopyFrom(WSRibbonRoot other)
        {
            WorkspaceTabs.Clear();
            WorkspaceTabs.AddRange(other.WorkspaceTabs.Select(XmlForm.Copy));
        }
    }

    public class WSRibbonTabSourceReference : CustomizationElement
    {
        [XmlAttribute]
        public string TabId { get; set; }

        [XmlAttribute]
        public bool Show { get; set; } = true;
    }

    public class WorkspaceToolbar : CustomizationElement
    {
        [XmlAttribute]
        public string ToolbarId { get; set; }

        [XmlAttribute]
        public short Display { get; set; } = 1;
    }

    /// <summary>
    /// A workspace's toolbars, matched by the toolbar they show.
    /// </summary>
    public class WorkspaceToolbarCollection : List<WorkspaceToolbar>
    {
        public new bool Contains(WorkspaceToolbar toolbar)
        {
            return Exists(t => t.ToolbarId == toolbar.ToolbarId);
        }
    }

    public class WorkspacePopMenu : CustomizationElement
    {
        [XmlAttribute]
        public string PopMenuID { get; set; }

        [XmlAttribute]
        public short Display { get; set; } = 1;
    }

    /// <summary>
    /// A workspace's pop menus, matched by the menu they show.
    /// </summary>
    public class WorkspacePopMenuCollection : List<WorkspacePopMenu>
    {
        public new bool Contains(WorkspacePopMenu popMenu)
        {
            return Exists(p => p.PopMenuID == popMenu.PopMenuID);
        }
    }
}
