using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.License;
using IonSdsPlugin.Admin;
using IonSdsPlugin.Background;
using IonSdsPlugin.Client;

namespace IonSdsPlugin
{
    public class IonSdsPluginDefinition : PluginDefinition
    {
        /// <summary>Name of this plugin</summary>
        internal static string IonSdsPluginName = "IonSdsPlugin";

        /// <summary>Supported firmware on ALTETIX server</summary>
        internal static string IonSdsPluginMinFirmwareVersion = "6.8.4.0";


        /// <summary>License id</summary>
        internal static string IonSdsPluginLicenseId = "ALTETIX-IonSdsPlugin";
        /// <summary>License name</summary>
        internal static string IonSdsPluginLicenseName = "Secure Display Station Licenses";
        /// <summary>Plugin license format compatibility version</summary>
        internal static string IonSdsPluginLicenseCompatibleVersion = "1.0.0.0";
        /// <summary>Trial license default server count</summary>
        internal static int IonSdsPluginTrialLicenseCount = 10;
        /// <summary>Trial license default days</summary>
        internal static int IonSdsPluginTrialLicenseDays = 30;


		/// <summary>
		/// These identifiers key the plugin, its licence and its item kind in stored configuration,
		/// so changing one detaches data already saved under the old value.
		/// </summary>
		internal static Guid IonSdsPluginPluginId = new Guid("3C49AA26-376C-4ddc-8523-FE284CB8C964");                 // This plugin's ID
		internal static Guid IonSdsPluginKind = new Guid("3E55DA4F-D39A-4c41-8014-C6CF73239C83");                      // Used to identify Clients and Servers in XProtect   
		internal static Guid IonSdsPluginSidePanel = new Guid("3473C903-53A0-40eb-8F18-15C6639ABEB0");
		internal static Guid IonSdsPluginViewItemPlugin = new Guid("8FAEAA45-8450-4507-9D87-AAB15EFEFE29");
		internal static Guid IonSdsPluginSettingsPanel = new Guid("0076FE88-560A-442F-98EA-E5E65D851F3C");
		internal static Guid IonSdsPluginBackgroundPlugin = new Guid("CD7D7470-C23D-4004-883C-03E6FB9EBAE2");
		internal static Guid IonSdsPluginWorkSpacePluginId = new Guid("394ebfe2-3afd-41e2-8f0b-2f27145d8a43");
		internal static Guid IonSdsPluginWorkSpaceViewItemPluginId = new Guid("ae8c70ae-e607-4d32-8d3e-685274ace079");
		internal static Guid IonSdsPluginTabPluginId = new Guid("DC5771A0-8F8F-4b28-942E-1F2DD178BE06");
		internal static Guid IonSdsPluginViewLayoutId = new Guid("4980f680-e082-437c-8cbe-63a92cbb0b4b");
		internal static Guid IonSdsPluginWorkSpaceToolbarPluginId = new Guid("6C9F470F-1791-48A7-863E-C1C7B3BEE2DF");
		internal static Guid IonSdsPluginViewItemToolbarPluginId = new Guid("54BFE58C-5571-4B43-B9A2-231CB7271935");
		internal static Guid IonSdsPluginToolsOptionDialogPluginId = new Guid("05FC2687-9B87-419F-8EAE-F3F8735467D9");

        // IonSdsPluginOption property catagories
        internal static Guid IonSdsPluginBridgeIPAddressPropertyId = new Guid("FF96814D-95BA-4343-B76D-1AE866E3EB5A");
        /// <summary>
        /// Option values are read by these identifiers through GetOptionsConfiguration, so they
        /// must stay stable to keep existing settings.
        /// </summary>
        internal static Guid IonSdsPluginBridgeRtspPortPropertyId = new Guid("7D732219-5AA6-4C1F-B223-43234E945DCC");
        internal static Guid IonSdsPluginBridgeDefaultUsernamePropertyId = new Guid("C29EC1FE-0D73-466A-B273-576248F136CB");
        internal static Guid IonSdsPluginBridgeDefaultPasswordPropertyId = new Guid("468178D3-7734-4CFF-8476-643970484017");

        internal static Guid IonSdsPluginImagingServerDefaultIPAddressPropertyId = new Guid("BD681FB2-1D84-4ACC-8309-BA28E3713876");
        internal static Guid IonSdsPluginImagingServerDefaultPortPropertyId = new Guid("E2FE8DFA-3364-44C5-860A-8330A46163FE");
        internal static Guid IonSdsPluginImagingServerDefaultUsernamePropertyId = new Guid("6EDA5DF0-7A26-4AF2-B117-3D4C70A7C22C");
        internal static Guid IonSdsPluginImagingServerDefaultPasswordPropertyId = new Guid("D361DB29-214B-49B9-9B02-F0B2C337FECF");

        // The current mode as select by the user
        internal static Guid IonSdsPluginCurrentModePropertyId = new Guid("89F0995F-BFA9-458D-9DDE-A929D60CFBE1");

        /// <summary>
        /// The override properties return these lists by reference, so the host sees what Init adds
        /// and what Close clears.
        /// </summary>
        private List<BackgroundPlugin> _backgroundPlugins = new List<BackgroundPlugin>();
		private Collection<SettingsPanelPlugin> _settingsPanelPlugins = new Collection<SettingsPanelPlugin>();
		private List<ViewItemPlugin> _viewItemPlugins = new List<ViewItemPlugin>();
		private List<ItemNode> _itemNodes = new List<ItemNode>();
		private List<SidePanelPlugin> _sidePanelPlugins = new List<SidePanelPlugin>();
		private List<string> _messageIdStrings = new List<string>();
		private List<SecurityAction> _securityActions = new List<SecurityAction>();
		private List<WorkSpacePlugin> _workSpacePlugins = new List<WorkSpacePlugin>();
		private List<TabPlugin> _tabPlugins = new List<TabPlugin>();
		private List<ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin>();
		private List<WorkSpaceToolbarPlugin> _workSpaceToolbarPlugins = new List<WorkSpaceToolbarPlugin>();
		private List<ViewLayout> _viewLayouts = new List<ViewLayout>();
		private List<ToolsOptionsDialogPlugin> _toolsOptionsDialogPlugins = new List<ToolsOptionsDialogPlugin>();

        #region Constructor
        static IonSdsPluginDefinition()
        {
            // The static constructor loads the images before any instance Init passes them to the
            // item node.
            _treeNodeImage = IonSdsPlugin.Properties.Resources.DummyItem;
            _topTreeNodeImage = IonSdsPlugin.Properties.Resources.Server;
        }
        #endregion


        #region Override HelperPages methods
        /// <summary>
        /// Method that is called to make initializations when the plugin is loaded.
        /// </summary>
        public override void Init()
        {
			AdminPlacementHint = AdminPlacementHint.AutoSelect;
			// One item kind is registered for many display stations, and it is managed by the item
			// manager created here.
			_itemNodes.Add(new ItemNode(IonSdsPluginKind, Guid.Empty, "ALTETIX Secure Display Station", _treeNodeImage, "ALTETIX Secure Display Stations", _treeNodeImage, Category.IntegrationPlugins, true, ItemsAllowed.Many, new IonSdsPluginItemManager(IonSdsPluginKind), null));
			// The client panels are added only inside the Smart Client.
			if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
			{
				_sidePanelPlugins.Add(new IonSdsPluginSidePanelPlugin());
				_viewItemPlugins.Add(new IonSdsPluginViewItemPlugin());
			}

			if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Administration)
			{
				// The options dialog plugin is added only in the Management Client, which shows it
				// under Tools > Options.
				_toolsOptionsDialogPlugins.Add(new IonSdsPluginToolsOptionDialogPlugin());
			}

			// The background plugin is registered in every environment.
			_backgroundPlugins.Add(new IonSdsPluginBackgroundPlugin());
		}

        /// <summary>
        /// Method called when the Plugin is about to be unloaded.
        /// Clear all arrays.
        /// </summary>
        public override void Close()
        {
            _itemNodes.Clear();
            _sidePanelPlugins.Clear();
            _viewItemPlugins.Clear();
            _settingsPanelPlugins.Clear();
            _backgroundPlugins.Clear();
            _workSpacePlugins.Clear();
            _tabPlugins.Clear();
            _viewItemToolbarPlugins.Clear();
            _workSpaceToolbarPlugins.Clear();
            _toolsOptionsDialogPlugins.Clear();
        }

        /// <summary>
        /// Indicates the id of this plugin.
        /// </summary>
        public override Guid Id
        {
            get { return IonSdsPluginPluginId; }
        }

        /// <summary>
        /// Indicates the children ItemNodes.
        /// </summary>
        public override List<ItemNode> ItemNodes
        {
            get
            {
                return _itemNodes;
            }
        }

        /// <summary>
        /// Indicates the id of the parent for all children ItemNodes.
        /// </summary>
        public override Guid SharedNodeId
        {
            get
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// The display name of the plugin. For instance used on different language installations.
        /// </summary>
        public override string Name
        {
            get
            {
                return "ALTETIX";
            }
        }

		/// <summary>
		/// Name of the Plugin supplier.
		/// </summary>
		public override string Manufacturer
		{
            get
            {
                return "ALTETIX";
            }
        }

        /// <summary>
        /// Version of this plugin specified in the assembly.
        /// </summary>
        public override string VersionString
		{
			get
			{
				// The version comes from the assembly metadata, so it changes only with the
				// assembly version.
				return typeof(IonSdsPluginDefinition).Assembly.GetName().Version.ToString();
			}
		}

		/// <summary>
		/// Get the plugin icon.
		/// </summary>
		public override Image Icon
		{
			get
			{
				return _topTreeNodeImage;
			}
		}

		/// <summary>
		/// Plugins (user controls) on SidePanels of WorkSpace.
		/// </summary>
		public override List<SidePanelPlugin> SidePanelPlugins
		{
			get
			{
				return _sidePanelPlugins;
			}
		}

		/// <summary>
		/// Plugins (user controls) on SettingsPanelPlugin of WorkSpace.
		/// </summary>
		public override Collection<SettingsPanelPlugin> SettingsPanelPlugins
		{
			get
			{
				return _settingsPanelPlugins;
			}
		}

		/// <summary>
		/// Plugins (user controls) displayed on ViewItems.
		/// </summary>
		public override List<ViewItemPlugin> ViewItemPlugins
		{
			get
			{
				return _viewItemPlugins;
			}
		}

		/// <summary>
		/// Plugins (user controls) displayed on Extensions of Tabs on Workspace.
		/// </summary>
		public override List<WorkSpacePlugin> WorkSpacePlugins
		{
			get
			{
				return _workSpacePlugins;
			}
		}

		/// <summary>
		/// Plugins (user controls) in the Admin part of MCC.
		/// </summary>
		public override ICollection<TabPlugin> TabPlugins
		{
			get
			{
				return _tabPlugins;
			}
		}

		/// <summary>
		/// Plugins displayed in the toolbar inside the ViewItem
		/// </summary>
		public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins => _viewItemToolbarPlugins;

		/// <summary>
		/// Plugins displayed on the top toolbar in MCC in the client WorkSpace.
		/// </summary>
		public override List<WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins => _workSpaceToolbarPlugins;

		/// <summary>
		/// Plugins displayed on the Default Page.
		/// </summary>
		public override List<ViewLayout> ViewLayouts => _viewLayouts;

		/// <summary>
		/// Plugins in the 'Other' section of the Options Dialog in MC
		/// </summary>
		/// <remarks>NOTE: This is only supported in Milestone XProtect version 2021 R2 or later</remarks>
		public override List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins => _toolsOptionsDialogPlugins;

		/// <summary>
		/// Plugins running in the background.
		/// </summary>
		public override List<BackgroundPlugin> BackgroundPlugins
		{
			get
			{
				return _backgroundPlugins;
			}
		}

        public override List<string> PluginDefinedMessageIds
        {
            get
            {
                return _messageIdStrings;
            }
        }

        public override List<SecurityAction> SecurityActions
        {
            get
            {
                return _securityActions;
            }
            // Assigned values are discarded, and the getter always returns the list created with
            // the class.
            set
            {
            }
        }

        /// <summary>
        /// Initialize and return the plugin's UserControl instance (PluginUserControl inherits from UserControl).
        /// </summary>
        /// <returns>
        /// Instance of the plugin's UserControl.
        /// </returns>
        public override System.Windows.Forms.UserControl GenerateUserControl()
        {
            // A disposed control is replaced, because the admin tool may dispose the previous one
            // when the node changes.
            if (_treeNodeInfoUserControl == null || _treeNodeInfoUserControl.IsDisposed)
            {
                _treeNodeInfoUserControl = new HelpPage();
            }
            return _treeNodeInfoUserControl;
        }

        public override Collection<LicenseInformation> PluginLicenseRequest
        {
            get
            {
                // Reading this property initializes the licence handler on first use.
                return IonSdsPluginLicenseHandler.GetLicenseInformations();
            }
        }

        /// <summary>
        /// Indicate if the tree node user control should take all the space in the content area of the admin tool
        /// </summary>
        public override bool UserControlFillEntirePanel
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Private
        private UserControl _treeNodeInfoUserControl = null;

        /// <summary>The image used to show the item of this plugin in client panes</summary>
        private static Image _treeNodeImage = null;

        /// <summary>The image used for the top node of this plugin</summary>
        private static Image _topTreeNodeImage = null;

        /// <summary>The image used to show the item of this plugin in client panes</summary>
        internal static Image TreeNodeImage
        {
            get
            {
                return _treeNodeImage;
            }
        }
        #endregion
    }

}
