/*
 * Lets the user pick the station for a view item. Init binds the combo box to the view item
 * manager's configured items and preselects the one whose object id equals SdsId, and each later
 * choice writes that item's object id back to SdsId.
 */
using System.Linq;
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace IonSdsPlugin.Client
{
    /// <summary>
    /// Lists the SDS items and sets the view item's SdsId from the choice.
    /// </summary>
    public partial class IonSdsPluginPropertiesWpfUserControl : PropertiesWpfUserControl
    {
        private readonly IonSdsPluginViewItemManager _viewItemManager;

        public IonSdsPluginPropertiesWpfUserControl(IonSdsPluginViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            InitializeComponent();
        }

        public override void Init()
        {
            comboItems.ItemsSource = _viewItemManager.ConfigItems;
            // No match, or a null list, leaves nothing selected.
            comboItems.SelectedItem = _viewItemManager.ConfigItems?.FirstOrDefault((item) => item.FQID.ObjectId == _viewItemManager.SdsId);
        }

        private void comboItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboItems.SelectedItem is Item item)
            {
                _viewItemManager.SdsId = item.FQID.ObjectId;
            }
        }
    }
}
