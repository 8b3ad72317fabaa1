using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.EnvironmentManagement;
using VideoOS.Platform.Login;
using VideoOS.Platform.Messaging;

namespace IonSdsPlugin.Admin
{
    public partial class IonSdsPluginToolsOptionDialogUserControl : ToolsOptionsDialogUserControl
    {
        /// <summary>
        /// Both group boxes start hidden and disabled, and nothing shows until CurrentMode selects
        /// an item.
        /// </summary>
        public IonSdsPluginToolsOptionDialogUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets called by the application when the tab item for this user control is selected.
        /// </summary>
        public override void Init()
        {
        }

        /// <summary>
        /// Gets called when the application closes via the cancel button.
        /// </summary>
        public override void Close()
        {
        }

        #region My variables and properties

        //Open Network Bridge Ip Address
        public string BridgeIPAddress
        {
            get { return textIPAddress.Text; }
            // The setters map null to empty text, so the values handed to SaveChanges are never
            // null. The getters return the raw text.
            set { textIPAddress.Text = value ?? ""; }
        }

        //Open Network Bridge Rtsp Port
        public string BridgeRtspPort
        {
            get { return textRtspPort.Text; }
            // The port is kept as text and is neither parsed nor range-checked here, so whatever
            // is typed is saved as is.
            set { textRtspPort.Text = value ?? ""; }
        }

        //Open Network Bridge Default Username
        public string BridgeDefaultUsername
        {
            get { return onvifBridgeUsername.Text; }
            set { onvifBridgeUsername.Text = value ?? ""; }
        }

        //Open Network Bridge Default Password
        public string BridgeDefaultPassword
        {
            get { return onvifBridgePassword.Text; }
            set { onvifBridgePassword.Text = value ?? ""; }
        }

        //Imaging Server Default Username
        public string ImagingServerDefaultUsername
        {
            get { return imagingServerUsername.Text; }
            set { imagingServerUsername.Text = value ?? ""; }
        }

        //Imaging Server Default Password
        public string ImagingServerDefaultPassword
        {
            get { return imagingServerPassword.Text; }
            set { imagingServerPassword.Text = value ?? ""; }
        }

        //Current Mode
        public string CurrentMode
        {
            get { return modeComboBox.SelectedItem.ToString(); }

            // The value must match a combo box item exactly. The selection handler and the null
            // fallback compare against the same literals as the designer items.
            set
            {
                if (value != null)
                {
                    modeComboBox.SelectedItem = value;
                }
                else
                {
                    // A missing mode falls back to the bridge layout.
                    modeComboBox.SelectedItem = "Milestone Open Network Bridge";
                }
            }
        }

        //Indexchange handler
        private void modeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            //if the selected index is onvif bridge, show the onvif bridge gui
            if (modeComboBox.SelectedItem.ToString() == "Milestone Open Network Bridge")
            {
                // Both group boxes sit at the same location (6, 46), so only one may be visible at
                // a time.
                onvifBridgeBox.Visible = true;
                onvifBridgeBox.Enabled = true;
                // Restores the designer size. The control stays 17 pixels taller than the options
                // box (316 = 299 + 17).
                optionsBox.Size = new System.Drawing.Size(425, 299);
                this.Size = new System.Drawing.Size(435, 316);
            }
            else
            {
                onvifBridgeBox.Visible = false;
                onvifBridgeBox.Enabled = false;
            }

            //if the selected index is imaging server, show the imaging server gui
            if (modeComboBox.SelectedItem.ToString() == "Imaging Server")
            {
                imagingServerBox.Visible = true;
                imagingServerBox.Enabled = true;
                // Shrinks to fit the 115-high imaging box placed at y 46 (46 + 115 = 161, leaving
                // a margin inside 175). The control again adds 17 (192 = 175 + 17).
                optionsBox.Size = new System.Drawing.Size(425, 175);
                this.Size = new System.Drawing.Size(435, 192);
            }
            else
            {
                imagingServerBox.Visible = false;
                imagingServerBox.Enabled = false;
            }
        }

        //This handler to check the state of the login currently.

        private void login_TextChanged(object sender, System.EventArgs e)
        {

            // get the current Credential Cache
            var cache = VideoOS.Platform.Login.Util.BuildCredentialCache(

            // create the uri upon which we'll log into our cache..

            new System.Uri("http://" + VideoOS.Platform.Configuration.Instance.ServerName),

            // provide the specified username/password into our login parameter

            imagingServerUsername.Text,

            imagingServerPassword.Text,

            // define that we want Basic Authentication into our cache

            "basic");



            // create the loginSetting using our established uri and cache..

            var loginSettings = new LoginSettings(new System.Uri("http://"+VideoOS.Platform.Configuration.Instance.ServerName), cache, default(System.Guid), VideoOS.Platform.Configuration.Instance.ServerName, false);



            // create the network credentials off of these settings

            var netCred = VideoOS.Platform.Login.Util.GetCredential(Configuration.Instance.ServerFQID.ServerId);

            

            var folder = new BasicUserFolder();

            

            // if we have credentials, then we're clear to log in

            if (netCred != null)

            {

                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, "netCred is here: " + netCred.UserName);

            }

            if (loginSettings != null)

            {

                loginSettings.FireRequestNewToken();

                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, "login is here: " + (string.IsNullOrEmpty(loginSettings.Token) ? "no token" : "token received"));

            }
            if (folder != null)

            {



                EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, $"the folder have the following number of users: {folder.GetPropertyKeys().Count}");



            }
            





        }

        #endregion

    }
}
