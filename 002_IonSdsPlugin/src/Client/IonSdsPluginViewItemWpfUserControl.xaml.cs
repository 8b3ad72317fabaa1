using VideoOS.Platform.Client;

namespace IonSdsPlugin.Client
{
    /// <summary>
    /// Shows the name of the SDS item chosen for the view item.
    /// </summary>
    public partial class IonSdsPluginViewItemWpfUserControl : ViewItemWpfUserControl
    {
        private readonly IonSdsPluginViewItemManager _viewItemManager;

        public IonSdsPluginViewItemWpfUserControl(IonSdsPluginViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            InitializeComponent();
        }

        public override void Init()
        {
            textName.Text = _viewItemManager.SdsName ?? "No ALTETIX Secure Display Station selected";
        }
    }
}
