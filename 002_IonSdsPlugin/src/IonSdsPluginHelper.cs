using System;
using System.Xml;
using VideoOS.Platform;

namespace IonSdsPlugin
{
    internal static class IonSdsPluginHelper
    {
        #region Old
        /// <summary>
        /// Primary plugin options mode string
        /// </summary>
        internal const string c_ImagingModeDef = "Imaging Server";

        /// <summary>
        /// Secondary plugin options mode string
        /// </summary>
        internal const string c_OnvifModeDef = "Milestone Open Network Bridge";
        #endregion

        /// <summary>
        /// Test if the firmware version string is a supported version
        /// </summary>
        /// <param name="version">ALTETIX firmware version</param>
        /// <returns>True if the firmware is supported</returns>
        internal static bool IsSupportedVersion(string version)
        {
            // A null or empty version is treated as unsupported without trying to parse it.
            if (string.IsNullOrEmpty(version))
                return false;

            // The Version constructor throws on a string that is not two to four numeric parts, so
            // a malformed firmware string raises an exception rather than returning false.
            Version firmwareVersion = new Version(version);
            // If this is the engineering version we don't need to check versions
            Version engVersion = new Version("0.1.2.3");
            // This matches only the exact four-part value; "0.1.2" does not match, because its
            // missing revision compares lower than 3.
            if (firmwareVersion.CompareTo(engVersion) == 0)
                return true;

            // Check the supported version
            return firmwareVersion.CompareTo(new Version(IonSdsPluginDefinition.IonSdsPluginMinFirmwareVersion)) >= 0;
        }

        /// <summary>
        /// Utility function to instantiate a new XmlDocument to prepare a configuration item
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static XmlElement ToXml(string key, string value)
        {
            // Each call builds its own document, and the returned root stays owned by it, e.g.
            // <root><key>value</key></root>.
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlRoot = xmlDoc.CreateElement("root");
            xmlDoc.AppendChild(xmlRoot);
            XmlElement xmlChild = xmlDoc.CreateElement(key);
            xmlChild.InnerText = value;
            xmlRoot.AppendChild(xmlChild);
            return xmlRoot;
        }

        /// <summary>
        /// Utility function to extract the inner textof a configuration item xmlNode
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        internal static string GetInnerText(XmlNode xmlNode, string defaultValue)
        {
            if (xmlNode != null)
                return xmlNode.InnerText;
            return defaultValue;
        }

        /// <summary>
        /// Utility function to determine the current plugin options mode
        /// </summary>
        /// <returns></returns>
        internal static string GetCurrentMode()
        {
            XmlNode bridgeIPAddressNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeIPAddressPropertyId, isClient: false);
            String bridgeIPAddressString = IonSdsPluginHelper.GetInnerText(bridgeIPAddressNode, "");

            XmlNode bridgeRtspPortNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeRtspPortPropertyId, isClient: false);
            String bridgeRtspPortString = IonSdsPluginHelper.GetInnerText(bridgeRtspPortNode, "");

            XmlNode currentModeNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginCurrentModePropertyId, isClient: false);
            String currentModeString = IonSdsPluginHelper.GetInnerText(currentModeNode, "");
            // The stored current mode decides when it is one of the two modes.
            if ((currentModeString == c_ImagingModeDef) || (currentModeString == c_OnvifModeDef))
            {
                return currentModeString;
            }

            // With no stored mode, ONVIF mode needs both the bridge address and the RTSP port. A
            // missing node reads as an empty string, so one absent value falls back to imaging mode.
            if ((bridgeIPAddressString != "") && (bridgeRtspPortString != ""))
            {
                // The ONVIF mode plugin options values are available
                return c_OnvifModeDef;
            }

            // Default mode
            return c_ImagingModeDef;
        }
    }
}
