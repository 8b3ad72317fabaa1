/*
 * Binds a device item's stored properties to this admin control and queries the device through
 * IonApiClient to show its status. FillWithDefaultValue makes sure each property key exists,
 * FillContent copies the keys into the controls and, when an IP address is set, queries the
 * device, and UpdateItem writes the controls back as strings. Edits in the text boxes, the
 * protocol combo and both credential check boxes raise ConfigurationChangedByUser. A change in the
 * output count the device reports raises it too. The two private fields hold what the last device
 * query found, and the output count is also saved with the item.
 */
using IonApi;
using IonSdsPlugin;
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace IonSdsPlugin.Admin
{
    public partial class IonSdsPluginUserControl : UserControl
    {
        /// <summary>
        /// Firmware string from the last successful query. It is copied from the firmware label so
        /// that later checks use the exact text shown.
        /// </summary>
        private string _firmwareVersion = "";
        /// <summary>
        /// Number of display outputs. It is loaded from the item, replaced by the device's value on
        /// a successful query, and 0 means unknown or not yet configured.
        /// </summary>
        private int _displayOutputCount;

        public IonSdsPluginUserControl()
        {
            InitializeComponent();
        }

        #region Event Handling

        /// <summary>
        /// Raised whenever the control's content changes so the host can treat the item as
        /// modified. Handlers get this control as sender and empty EventArgs.
        /// </summary>
        internal event EventHandler ConfigurationChangedByUser;

        #endregion

        #region Private Properties

        /// <summary>
        /// Each of these properties reads or writes its control directly, so setting one fires that
        /// control's TextChanged or CheckedChanged handler and therefore
        /// ConfigurationChangedByUser.
        /// </summary>
        internal string DisplayName
        {
            get { return textBoxName.Text; }
            set { textBoxName.Text = value; }
        }

        internal string Description
        {
            get { return textBoxDesc.Text; }
            set { textBoxDesc.Text = value; }
        }

        internal string IPAddress
        {
            get { return textBoxIPAddress.Text; }
            set { textBoxIPAddress.Text = value; }
        }

        internal string Protocol
        {
            get { return comboBoxProtocol.Text; }
            set { comboBoxProtocol.Text = value; }
        }

        internal string Username
        {
            get { return textBoxUsername.Text; }
            set { textBoxUsername.Text = value; }
        }

        internal string Password
        {
            get { return textBoxPassword.Text; }
            set { textBoxPassword.Text = value; }
        }

        /// <summary>
        /// Backs the "use default bridge credentials" check box. Setting it fires
        /// OnUseDefaultBridgeCheckedChanged, which enables or disables the bridge text boxes.
        /// </summary>
        internal bool UseDefaultBridgeCred
        {
            get { return checkUseDefaultBridgeCred.Checked; }
            set { checkUseDefaultBridgeCred.Checked = value; }
        }

        internal string BridgeUsername
        {
            get { return textBridgeUsername.Text; }
            set { textBridgeUsername.Text = value; }
        }

        internal string BridgePassword
        {
            get { return textBridgePassword.Text; }
            set { textBridgePassword.Text = value; }
        }

        internal bool UseImagingServerCred
        {
            get { return ImagingServerCheckBox.Checked; }
            set { ImagingServerCheckBox.Checked = value; }
        }

        internal string ImagingUsername
        {
            get { return textImagingUsername.Text; }
            set { textImagingUsername.Text = value; }
        }

        internal string ImagingPassword
        {
            get { return textImagingPassword.Text; }
            set { textImagingPassword.Text = value; }
        }

        /// <summary>
        /// The setter is private: only the device query in this class updates the value.
        /// </summary>
        internal string FirmwareVersion
        {
            get { return _firmwareVersion; }
            private set { _firmwareVersion = value; }
        }

        /// <summary>
        /// The setter is private. FillContent, RefreshDeviceInfo and ClearContent change it, and
        /// ClearContent does so without raising the change event.
        /// </summary>
        internal int DisplayOutputCount
        {
            get { return _displayOutputCount; }
            private set { _displayOutputCount = value; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shared TextChanged handler wired to the text boxes and the protocol combo; it only
        /// forwards the change to ConfigurationChangedByUser subscribers.
        /// </summary>
        internal void OnUserChange(object sender, EventArgs e)
        {
            if (this.ConfigurationChangedByUser != null)
            {
                ConfigurationChangedByUser(this, new EventArgs());

            }
        }

        /// <summary>
        /// Unchecking default credentials enables the bridge username and password boxes, and
        /// checking disables them. The result is then reported as a user change.
        /// </summary>
        private void OnUseDefaultBridgeCheckedChanged(object sender, EventArgs e)
        {
            textBridgeUsername.Enabled = !checkUseDefaultBridgeCred.Checked;
            textBridgePassword.Enabled = !checkUseDefaultBridgeCred.Checked;
            if (this.ConfigurationChangedByUser != null)
            {
                ConfigurationChangedByUser(this, new EventArgs());
            }
        }

        /// <summary>
        /// Builds a one-off client from the current fields, without saving anything, and runs the
        /// same query FillContent uses.
        /// </summary>
        private void btnTestConnection_Click(object sender, EventArgs e)
        {
            IonApiClient client = new IonApiClient();
            // Only the exact text "HTTP" selects HTTP; any other text, including an empty string,
            // selects HTTPS.
            client.Protocol = this.Protocol == "HTTP" ? IonApiProtocol.HTTP : IonApiProtocol.HTTPS;

            if (System.Uri.CheckHostName(this.IPAddress) != UriHostNameType.IPv4)
            {
                MessageBox.Show("Invalid IPv4 adress entered");
                return;
            }

            client.DeviceAddress = System.Net.IPAddress.Parse(this.IPAddress);
            // The port follows the protocol choice: 80 for HTTP, 443 otherwise.
            client.DevicePort = (ushort)(this.Protocol == "HTTP" ? 80 : 443);
            client.Username = this.Username;
            client.Password = this.Password;

            RefreshDeviceInfo(client);
        }

        /// <summary>
        /// Adds any missing key with its default and leaves existing values untouched. Flags
        /// default to "True", the output count to "1" and everything else to "". Run this before
        /// FillContent, which indexes each of these keys directly.
        /// </summary>
        internal void FillWithDefaultValue(VideoOS.Platform.Item item)
        {
            item.Properties["Description"] = item.Properties.ContainsKey("Description") ? item.Properties["Description"] : "";
            item.Properties["IPAddress"] = item.Properties.ContainsKey("IPAddress") ? item.Properties["IPAddress"] : "";
            item.Properties["Protocol"] = item.Properties.ContainsKey("Protocol") ? item.Properties["Protocol"] : "";
            item.Properties["Username"] = item.Properties.ContainsKey("Username") ? item.Properties["Username"] : "";
            item.Properties["Password"] = item.Properties.ContainsKey("Password") ? item.Properties["Password"] : "";
            item.Properties["UseDefaultBridgeCred"] = item.Properties.ContainsKey("UseDefaultBridgeCred") ? item.Properties["UseDefaultBridgeCred"] : "True";
            item.Properties["BridgeUsername"] = item.Properties.ContainsKey("BridgeUsername") ? item.Properties["BridgeUsername"] : "";
            item.Properties["BridgePassword"] = item.Properties.ContainsKey("BridgePassword") ? item.Properties["BridgePassword"] : "";
            item.Properties["DisplayOutputCount"] = item.Properties.ContainsKey("DisplayOutputCount") ? item.Properties["DisplayOutputCount"] : "1";
            item.Properties["UseDefaultImagingServerCred"] = item.Properties.ContainsKey("UseDefaultImagingServerCred") ? item.Properties["UseDefaultImagingServerCred"] : "True";
            item.Properties["ImagingUsername"] = item.Properties.ContainsKey("ImagingUsername") ? item.Properties["ImagingUsername"] : "";
            item.Properties["ImagingPassword"] = item.Properties.ContainsKey("ImagingPassword") ? item.Properties["ImagingPassword"] : "";
        }

        /// <summary>
        /// Loads the item into the controls, shows or hides the mode-specific credential boxes, and
        /// queries the device if an address is stored. The device is reset to defaults only on the
        /// first successful contact.
        /// </summary>
        internal void FillContent(VideoOS.Platform.Item item)
        {
            DisplayName = item.Name;
            Description = item.Properties["Description"];
            IPAddress = item.Properties["IPAddress"];
            Protocol = item.Properties["Protocol"];
            Username = item.Properties["Username"];
            Password = item.Properties["Password"];
            // Flags are stored as strings. Only the exact text "True" checks the box, which
            // matches what UpdateItem writes.
            UseDefaultBridgeCred = item.Properties["UseDefaultBridgeCred"] == "True";
            BridgeUsername = item.Properties["BridgeUsername"];
            BridgePassword = item.Properties["BridgePassword"];
            DisplayOutputCount = Convert.ToInt32(item.Properties["DisplayOutputCount"]);
            UseImagingServerCred = item.Properties["UseDefaultImagingServerCred"] == "True";
            ImagingUsername = item.Properties["ImagingUsername"];
            ImagingPassword = item.Properties["ImagingPassword"];

            // Verify that the bridge IP address option has been defined
            if (VideoOS.Platform.Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeIPAddressPropertyId, false)==null)
            {
                labelWarning.Visible = true;
            }

            UpdateModeBoxes();

            // The query runs only when an address is stored. Unlike the test button, there is no
            // IPv4 check here: a parse failure throws and ends up in the catch below, where it is
            // logged.
            if (!string.IsNullOrEmpty(this.IPAddress))
            {
                try
                {
                    IonApiClient client = new IonApiClient();
                    client.Protocol = this.Protocol == "HTTP" ? IonApiProtocol.HTTP : IonApiProtocol.HTTPS;
                    client.DeviceAddress = System.Net.IPAddress.Parse(this.IPAddress);
                    client.DevicePort = (ushort)(this.Protocol == "HTTP" ? 80 : 443);
                    client.Username = this.Username;
                    client.Password = this.Password;

                    // Captured before RefreshDeviceInfo, because that call may replace
                    // DisplayOutputCount with the device's value. A stored count of 0 means the
                    // device has not been set up yet. Because FillWithDefaultValue defaults the
                    // count to "1", this happens only when a 0 was saved.
                    bool configureDefaultSettings = (DisplayOutputCount == 0);
                    bool isConnected = RefreshDeviceInfo(client);
                    if (configureDefaultSettings && isConnected)
                    {
                        ConfigureDeviceDefaults(client);
                    }
                }
                catch (Exception ex)
                {
                    VideoOS.Platform.EnvironmentManager.Instance.Log(true, IonSdsPluginDefinition.IonSdsPluginName, "FillContent - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Inverse of FillContent. Every value is written as a string, with flags as "True"/"False"
        /// and the output count in decimal, so a later FillContent reads them back unchanged.
        /// </summary>
        internal void UpdateItem(VideoOS.Platform.Item item)
        {
            // Update item.
            item.Name = this.DisplayName;
            item.Properties["Description"] = this.Description;
            item.Properties["IPAddress"] = this.IPAddress;
            item.Properties["Protocol"] = this.Protocol;
            item.Properties["Username"] = this.Username;
            item.Properties["Password"] = this.Password;
            item.Properties["UseDefaultBridgeCred"] = this.UseDefaultBridgeCred == true ? "True" : "False";
            item.Properties["BridgeUsername"] = this.BridgeUsername;
            item.Properties["BridgePassword"] = this.BridgePassword;
            item.Properties["DisplayOutputCount"] = this.DisplayOutputCount.ToString();
            item.Properties["UseDefaultImagingServerCred"] = this.UseImagingServerCred == true ? "True" : "False";
            item.Properties["ImagingUsername"] = this.ImagingUsername;
            item.Properties["ImagingPassword"] = this.ImagingPassword;
        }

        /// <summary>
        /// Resets every field to an empty or default state and the device panel to "Unknown"/"Not
        /// Connected". It writes through the properties, so the text and check changes also fire
        /// the user-change handlers.
        /// </summary>
        internal void ClearContent()
        {
            this.DisplayName = "";
            this.Description = "";
            this.IPAddress = "";
            this.Protocol = "";
            this.Username = "";
            this.Password = "";
            this.UseDefaultBridgeCred = true;
            this.BridgeUsername = "";
            this.BridgePassword = "";
            this.UseImagingServerCred = true;
            this.ImagingUsername = "";
            this.ImagingPassword = "";

            this.DisplayOutputCount = 0;

            this.labelStatus.Text = "Unknown";
            this.labelStatus.ForeColor = Color.DarkRed;

            this.labelModel.Text = "Unknown";
            this.labelModel.ForeColor = Color.DarkRed;

            this.labelSerialNumber.Text = "Unknown";
            this.labelSerialNumber.ForeColor = Color.DarkRed;

            this.labelFirmwareVersion.Text = "Unknown";
            this.labelFirmwareVersion.ForeColor = Color.DarkRed;

            this.labelOutput1.Text = "Not Connected";
            this.labelOutput2.Text = "Not Connected";
            this.labelOutput3.Text = "Not Connected";
        }

        /// <summary>
        /// Queries all device parameters and fills the information panel. It returns true only when
        /// the query completes, even if the model or firmware is unsupported; those cases only show
        /// a message. Status labels are updated on each path, and any exception is turned into a
        /// "Communication error" status.
        /// </summary>
        private bool RefreshDeviceInfo(IonApiClient client)
        {
            bool success = false;
            try
            {
                this.labelStatus.Text = "Connecting...";
                this.labelStatus.ForeColor = Color.Gray;

                // Requests the full parameter list ("*") with 5000 as the second argument. The
                // values are then read through the client's indexer.
                IonApiCallStatus result = client.ParamList("*", 5000);
                if (result == IonApiCallStatus.Completed)
                {
                    // Both the plain and the "ION-" prefixed model names map to the short name;
                    // for example "ION-R150" shows as "R150". An unknown model leaves the label
                    // unchanged and only warns.
                    switch (client["system.model"])
                    {
                        case "R100S":
                        case "ION-R100S":
                            this.labelModel.Text = "R100S";
                            this.labelModel.ForeColor = Color.Black;
                            break;

                        case "R150":
                        case "ION-R150":
                            this.labelModel.Text = "R150";
                            this.labelModel.ForeColor = Color.Black;
                            break;

                        case "R200":
                        case "ION-R200":
                            this.labelModel.Text = "R200";
                            this.labelModel.ForeColor = Color.Black;
                            break;

                        case "R300":
                        case "ION-R300":
                            this.labelModel.Text = "R300";
                            this.labelModel.ForeColor = Color.Black;
                            break;

                        default:
                            MessageBox.Show("Unsupported device model.  (Model = " + client["system.model"] + ")", "ALTETIX");
                            break;
                    }

                    // If the device reports a count, a difference from the stored count replaces
                    // it and raises the change event so the new value gets saved. For example,
                    // stored 1 and reported "2" makes the count 2. If the device reports no count,
                    // it is set to 0 without raising the event.
                    if (client["displayoutputmanager.displayoutputcount"] != null)
                    {
                        int curDisplayOutputCount = Convert.ToInt32(client["displayoutputmanager.displayoutputcount"]);
                        if (curDisplayOutputCount != this.DisplayOutputCount)
                        {
                            this.DisplayOutputCount = curDisplayOutputCount;
                            if (this.ConfigurationChangedByUser != null)
                            {
                                ConfigurationChangedByUser(this, new EventArgs());
                            }
                        }
                    }
                    else
                    {
                        this.DisplayOutputCount = 0;
                    }

                    // Resizes the panel and hides the rows for outputs the device lacks. The
                    // heights are 165, 195 and 225 for 1, 2 and 3 outputs. For example, count 2
                    // gives height 195 and hides only output 3. Any other count, including 0,
                    // leaves the layout as it was.
                    switch (this.DisplayOutputCount)
                    {
                        case 1:
                            groupBox1.Size = new Size(488, 165);
                            labelOutput2.Hide();
                            label10.Hide();
                            labelOutput3.Hide();
                            label11.Hide();
                            break;

                        case 2:
                            groupBox1.Size = new Size(488, 195);
                            labelOutput2.Show();
                            label10.Show();
                            labelOutput3.Hide();
                            label11.Hide();
                            break;

                        case 3:
                            groupBox1.Size = new Size(488, 225);
                            labelOutput2.Show();
                            label10.Show();
                            labelOutput3.Show();
                            label11.Show();
                            break;
                    }

                    this.labelSerialNumber.Text = client["system.serialnum"];
                    this.labelSerialNumber.ForeColor = Color.Black;

                    this.labelFirmwareVersion.Text = client["system.firmwareversion"];
                    this.labelFirmwareVersion.ForeColor = Color.Black;
                    this.FirmwareVersion = this.labelFirmwareVersion.Text;
                    // Checks the firmware string just read against the plugin's minimum version
                    // and only warns; success is still reported.
                    if (!IonSdsPluginHelper.IsSupportedVersion(this.FirmwareVersion))
                    {
                        MessageBox.Show("The device firmware version is not supported.  (Min version = " + IonSdsPluginDefinition.IonSdsPluginMinFirmwareVersion + ")", "ALTETIX");
                    }

                    // A missing key means the output does not exist on this model. Otherwise only
                    // the exact text "True" counts as connected.
                    if (client["displayoutput_1.connected"] != null)
                    {
                        this.labelOutput1.Text = client["displayoutput_1.connected"] == "True" ? "Connected" : "Not Connected";
                    }
                    else
                    {
                        this.labelOutput1.Text = "Not Present";
                    }
                    if (client["displayoutput_2.connected"] != null)
                    {
                        this.labelOutput2.Text = client["displayoutput_2.connected"] == "True" ? "Connected" : "Not Connected";
                    }
                    else
                    {
                        this.labelOutput2.Text = "Not Present";
                    }
                    if (client["displayoutput_3.connected"] != null)
                    {
                        this.labelOutput3.Text = client["displayoutput_3.connected"] == "True" ? "Connected" : "Not Connected";
                    }
                    else
                    {
                        this.labelOutput3.Text = "Not Present";
                    }

                    success = true;
                    this.labelStatus.Text = "Connected";
                    this.labelStatus.ForeColor = Color.DarkGreen;
                }
                else
                {
                    this.labelStatus.Text = "Not Connected";
                    this.labelStatus.ForeColor = Color.DarkRed;
                    MessageBox.Show(String.Format("Unable to query device information.  (Status = {0})",result), "ALTETIX");
                }
            }
            catch
            {
                this.labelStatus.Text = "Communication error";
                this.labelStatus.ForeColor = Color.DarkRed;
                MessageBox.Show("An unexpected error occured while querying the device information.", "ALTETIX");
            }

            return success;
        }

        /// <summary>
        /// Puts the device into a known blank state. ClearView assigns 38 values (2 views, 3
        /// settings each plus 16 tiles) and ClearDatasource assigns 384 (32 sources, 12 settings
        /// each). SetParams("*", 0) follows, then SaveParams(0) only if SetParams completed.
        /// Success depends on the status of the last call made.
        /// </summary>
        private bool ConfigureDeviceDefaults(IonApiClient client)
        {
            bool success = false;
            try
            {
                // Reset views to a default state.
                for (int viewId = 1; viewId <= 2; viewId++)
                {
                    this.ClearView(client, viewId);
                }

                // Reset data sources to a default state.
                for (int datasourceId = 1; datasourceId <= 32; datasourceId++)
                {
                    this.ClearDatasource(client, datasourceId);
                }

                IonApiCallStatus result = client.SetParams("*", 0);
                if (result == IonApiCallStatus.Completed)
                {
                    result = client.SaveParams(0);
                }

                // Here result holds SetParams' status if that failed, otherwise SaveParams'
                // status, so either failure produces this message.
                if (result != IonApiCallStatus.Completed)
                {
                    MessageBox.Show(String.Format("Unable to set device default configuration.  (Status = {0})",result), "ALTETIX");
                }
                success = result == IonApiCallStatus.Completed;
            }
            catch
            {
                MessageBox.Show("An unexpected error occured while setting the device default configuration.", "ALTETIX");
            }
            return success;
        }

        /// <summary>
        /// Points display output N at view N, so output 1 shows view 1 and output 2 shows view 2.
        /// It then blanks the view's name, sets a 2x2 layout and sets all 16 tile data sources to
        /// "-1".
        /// </summary>
        private void ClearView(IonApiClient client, int viewId)
        {
            client[String.Format("displayoutput_{0}.selectedview", viewId)] = viewId.ToString();
            client[String.Format("view_{0}.name", viewId)] = "";
            client[String.Format("view_{0}.tilelayout", viewId)] = "2x2";
            for (int tileId = 1; tileId <= 16; tileId++)
            {
                client[String.Format("view_{0}.tile_{1}.datasource", viewId, tileId)] = "-1";
            }
        }

        /// <summary>
        /// Writes fixed defaults for one data source slot. The slot is disabled, typed as
        /// videoonvif with unicast RTSP, given decoding priority 3 and HTTP port 80, and has PTZ
        /// off and its name, credentials, URI and tokens emptied.
        /// </summary>
        private void ClearDatasource(IonApiClient client, int datasourceId)
        {
            client[String.Format("datasource_{0}.name", datasourceId)] = "";
            client[String.Format("datasource_{0}.enabled", datasourceId)] = "False";
            client[String.Format("datasource_{0}.datatype", datasourceId)] = "videoonvif";
            client[String.Format("datasource_{0}.rtspstreammode", datasourceId)] = "unicast";
            client[String.Format("datasource_{0}.username", datasourceId)] = "";
            client[String.Format("datasource_{0}.password", datasourceId)] = "";
            client[String.Format("datasource_{0}.sourceuri", datasourceId)] = "";
            client[String.Format("datasource_{0}.decodingpriority", datasourceId)] = "3";
            client[String.Format("datasource_{0}.ptzenabled", datasourceId)] = "False";
            client[String.Format("datasource_{0}.httpport", datasourceId)] = "80";
            client[String.Format("datasource_{0}.profiletoken", datasourceId)] = "";
            client[String.Format("datasource_{0}.ptztoken", datasourceId)] = "";
        }

        /// <summary>
        /// Shows and enables the credential group that matches the plugin's current mode. Both
        /// groups sit at the same spot on the form, and since the mode string cannot equal both
        /// values, at most one is shown; any other mode hides both.
        /// </summary>
        private void UpdateModeBoxes()
        {
            string currentMode = IonSdsPluginHelper.GetCurrentMode();
            if (currentMode == "Milestone Open Network Bridge")
            {
                bridgeBox.Visible = true;
                bridgeBox.Enabled = true;
            }
            else
            {
                bridgeBox.Visible = false;
                bridgeBox.Enabled = false;
            }

            if (currentMode == "Imaging Server")
            {
                imagingServerBox.Visible = true;
                imagingServerBox.Enabled = true;
                return;
            }

            imagingServerBox.Visible = false;
            imagingServerBox.Enabled = false;
        }
        #endregion

        /// <summary>
        /// Same pattern as the bridge check box: default imaging credentials disable the custom
        /// username and password boxes, and the change is reported to subscribers.
        /// </summary>
        private void ImagingServerCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            textImagingUsername.Enabled = !ImagingServerCheckBox.Checked;
            textImagingPassword.Enabled = !ImagingServerCheckBox.Checked;
            if (ConfigurationChangedByUser != null)
            {
                ConfigurationChangedByUser(this, new EventArgs());
            }
        }
    }
}
