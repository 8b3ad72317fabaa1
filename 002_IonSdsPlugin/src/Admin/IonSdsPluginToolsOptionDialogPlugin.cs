using System.Xml;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using System;

namespace IonSdsPlugin.Admin
{
    /// <summary>
    /// Options-dialog tab that loads the bridge and imaging server settings into its user control
    /// and writes them back to the option store.
    /// </summary>
    public class IonSdsPluginToolsOptionDialogPlugin : ToolsOptionsDialogPlugin
    {
        private IonSdsPluginToolsOptionDialogUserControl _myUserControl;

        /// <summary>
        /// Gets called by the environment, after all loaded plugins are created.
        /// </summary>
        public override void Init()
        {
        }

        /// <summary>
        /// Gets called by the environment on shutdown.
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Writes every field as it stands, whichever mode is selected, so the credentials of the
        /// hidden mode are kept as well. Each value goes under its own property id with the same
        /// false flag used when reading in GenerateUserControl. Changing the id or flag on one side
        /// only leaves the other side unable to find the value.
        /// </summary>
        public override bool SaveChanges()
        {
            // Null until GenerateUserControl has run. In that case nothing is written, and the
            // method still reports success.
            if (_myUserControl != null)
            {
                //Save state of admin user control
                //Save Current Mode
                Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginCurrentModePropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", _myUserControl.CurrentMode));

                //Save Default Open Network Bridge Ip Address
                Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeIPAddressPropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", _myUserControl.BridgeIPAddress));

                //Save Default Open Network Bridge Rtsp Port
                Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeRtspPortPropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", _myUserControl.BridgeRtspPort));

                //Save Default Open Network Bridge Username
                Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeDefaultUsernamePropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", _myUserControl.BridgeDefaultUsername));

                //Save Default Open Network Bridge Password
                Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeDefaultPasswordPropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", _myUserControl.BridgeDefaultPassword));

                //Save Default Imaging Server Username
                Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginImagingServerDefaultUsernamePropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", _myUserControl.ImagingServerDefaultUsername));

                //Save Default Imaging Server Password
                Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginImagingServerDefaultPasswordPropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", _myUserControl.ImagingServerDefaultPassword));
            }

            return true;
        }

        /// <summary>
        /// Gets the plugin name.
        /// </summary>
        public override string Name
        {
            get { return "ALTETIX"; }
        }

        /// <summary>
        /// Gets the plugin id.
        /// </summary>
        public override Guid Id
        {
            get { return IonSdsPluginDefinition.IonSdsPluginToolsOptionDialogPluginId; }
        }

        /// <summary>
        /// Builds a fresh control on each call and replaces the field, so SaveChanges always saves
        /// from the most recently generated one. The mode is assigned last. Selecting it raises the
        /// combo box handler, which shows the matching group box; both boxes start hidden.
        /// </summary>
        public override ToolsOptionsDialogUserControl GenerateUserControl()
        {
            _myUserControl = new IonSdsPluginToolsOptionDialogUserControl();

            //Open Network Bridge Ip Address
            XmlNode ipAddressSetting = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeIPAddressPropertyId, false);
            _myUserControl.BridgeIPAddress = IonSdsPluginHelper.GetInnerText(ipAddressSetting, "");

            //Open Network Bridge Rtsp Port
            XmlNode rtspPortSetting = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeRtspPortPropertyId, false);
            // With no stored port the field falls back to "554". Every other setting falls back to
            // empty text.
            _myUserControl.BridgeRtspPort = IonSdsPluginHelper.GetInnerText(rtspPortSetting, "554");

            //Open Network Bridge Username
            XmlNode bridgeDefaultUsernameSetting = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeDefaultUsernamePropertyId, false);
            _myUserControl.BridgeDefaultUsername = IonSdsPluginHelper.GetInnerText(bridgeDefaultUsernameSetting, "");

            //Open Network Bridge Password
            XmlNode bridgeDefaultPasswordSetting = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeDefaultPasswordPropertyId, false);
            _myUserControl.BridgeDefaultPassword = IonSdsPluginHelper.GetInnerText(bridgeDefaultPasswordSetting, "");

            //Imaging Server Username
            XmlNode imagingServerDefaultUsernameSetting = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginImagingServerDefaultUsernamePropertyId, false);
            _myUserControl.ImagingServerDefaultUsername = IonSdsPluginHelper.GetInnerText(imagingServerDefaultUsernameSetting, "");

            //Imaging Server Password
            XmlNode imagingServerDefaultPasswordSetting = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginImagingServerDefaultPasswordPropertyId, false);
            _myUserControl.ImagingServerDefaultPassword = IonSdsPluginHelper.GetInnerText(imagingServerDefaultPasswordSetting, "");

            //Mode
            _myUserControl.CurrentMode = IonSdsPluginHelper.GetCurrentMode();

            return _myUserControl;
        }
    }
}
