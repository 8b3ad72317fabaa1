// Stand-in for the host's plug-in SDK (VideoOS.Platform): the base classes that a plug-in derives
// from and that the host program calls. They hold no host logic; the host is not here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.License;

namespace VideoOS.Platform
{
    public abstract class PluginDefinition
    {
        public AdminPlacementHint AdminPlacementHint { get; set; }

        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual string Manufacturer => "";
        public virtual string VersionString => "";
        public abstract Image Icon { get; }
        public virtual Guid SharedNodeId => Guid.Empty;
        public virtual bool UserControlFillEntirePanel => false;

        public abstract void Init();
        public abstract void Close();

        public virtual List<ItemNode> ItemNodes => null;
        public virtual List<BackgroundPlugin> BackgroundPlugins => null;
        public virtual List<SidePanelPlugin> SidePanelPlugins => null;
        public virtual Collection<SettingsPanelPlugin> SettingsPanelPlugins => null;
        public virtual List<ViewItemPlugin> ViewItemPlugins => null;
        public virtual List<WorkSpacePlugin> WorkSpacePlugins => null;
        public virtual ICollection<TabPlugin> TabPlugins => null;
        public virtual List<ViewItemToolbarPlugin> ViewItemToolbarPlugins => null;
        public virtual List<WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins => null;
        public virtual List<ViewLayout> ViewLayouts => null;
        public virtual List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins => null;
        public virtual List<string> PluginDefinedMessageIds => null;
        public virtual List<SecurityAction> SecurityActions { get; set; }
        public virtual Collection<LicenseInformation> PluginLicenseRequest => null;

        /// <summary>
        /// The page the Management Client shows for the plug-in's top node.
        /// </summary>
        public virtual UserControl GenerateUserControl() => null;
    }

    public class SecurityAction
    {
    }
}

namespace VideoOS.Platform.Admin
{
    public enum AdminPlacementHint
    {
        AutoSelect
    }

    public enum Category
    {
        IntegrationPlugins
    }

    public enum ItemsAllowed
    {
        Many
    }

    /// <summary>
    /// A node of the Management Client's tree: a kind of item, and the manager of its items.
    /// </summary>
    public class ItemNode
    {
        public ItemNode(Guid kind, Guid parentKind, string name, Image image, string namePlural, Image imagePlural,
                        Category category, bool includeInExport, ItemsAllowed itemsAllowed, ItemManager itemManager, List<ItemNode> children)
        {
            Kind = kind;
            Name = name;
            Image = image;
            NamePlural = namePlural;
            ItemManager = itemManager;
        }

        public Guid Kind { get; }
        public string Name { get; }
        public Image Image { get; }
        public string NamePlural { get; }
        public ItemManager ItemManager { get; }
    }

    /// <summary>
    /// What the Management Client asks of a plug-in about the items of one kind: a detail panel,
    /// and creating, saving, listing and deleting items.
    /// </summary>
    public abstract class ItemManager
    {
        /// <summary>
        /// Raised when the user changed the item in the panel; the host then offers to save.
        /// </summary>
        public event EventHandler ConfigurationChangedByUser;

        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }

        public abstract UserControl GenerateDetailUserControl();

        public virtual void ReleaseUserControl()
        {
        }

        public abstract void FillUserControl(Item item);
        public abstract void ClearUserControl();
        public abstract bool ValidateAndSaveUserControl();
        public abstract Item CreateItem(Item parentItem, FQID suggestedFQID);
        public abstract void DeleteItem(Item item);
        public abstract List<Item> GetItems();
        public abstract Item GetItem(FQID fqid);

        protected void ConfigurationChangedByUserHandler(object sender, EventArgs e)
        {
            ConfigurationChangedByUser?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A page of the Management Client's Tools > Options dialog.
    /// </summary>
    public abstract class ToolsOptionsDialogPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract ToolsOptionsDialogUserControl GenerateUserControl();
        public abstract bool SaveChanges();
    }

    public class ToolsOptionsDialogUserControl : UserControl
    {
        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }
    }

    public class TabPlugin
    {
    }
}

namespace VideoOS.Platform.Background
{
    /// <summary>
    /// Runs in the host programs that TargetEnvironments names, from Init to Close.
    /// </summary>
    public abstract class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual List<EnvironmentType> TargetEnvironments => new List<EnvironmentType>();
        public abstract void Init();
        public abstract void Close();
    }
}
