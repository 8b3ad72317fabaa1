/*
 * Does the Event Server's licence work. Init updates the licence counter, logs when the licence is
 * no longer current (telling the grace period from full expiry), and registers for
 * configuration-changed indications, each of which updates the counter again. Close unregisters
 * that receiver and closes the licence handler.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;

namespace IonSdsPlugin.Background
{
    /// <summary>
    /// Runs in the Event Server and keeps the licence counter equal to the SDS items in the
    /// configuration.
    /// </summary>
    public class IonSdsPluginBackgroundPlugin : BackgroundPlugin
    {
        /// <summary>
        /// The token that RegisterReceiver returns; Close hands it back to UnRegisterReceiver.
        /// </summary>
        private object _configurationChangedHandler;

        public override Guid Id
        {
            get { return IonSdsPluginDefinition.IonSdsPluginBackgroundPlugin; }
        }

        public override string Name
        {
            get { return "ALTETIX Background Plugin"; }
        }

        /// <summary>
        /// Only the Event Server saves the licence counter.
        /// </summary>
        public override List<EnvironmentType> TargetEnvironments
        {
            // A new list on each read; the example host starts a background plug-in only when this
            // list holds Service.
            get { return new List<EnvironmentType>() { EnvironmentType.Service }; }
        }

        public override void Init()
        {
            IonSdsPluginLicenseHandler.UpdateCounter();
            if (!IonSdsPluginLicenseHandler.IsCurrent())
            {
                EnvironmentManager.Instance.Log(true, IonSdsPluginDefinition.IonSdsPluginName, IonSdsPluginLicenseHandler.IsInGracePeriod()
                    ? "The ALTETIX license has expired and is in its grace period."
                    : "The ALTETIX license and its grace period have expired.");
            }
            _configurationChangedHandler = EnvironmentManager.Instance.RegisterReceiver(ConfigurationChanged, new MessageIdFilter(MessageId.Server.ConfigurationChangedIndication));
        }

        public override void Close()
        {
            EnvironmentManager.Instance.UnRegisterReceiver(_configurationChangedHandler);
            _configurationChangedHandler = null;
            IonSdsPluginLicenseHandler.Close();
        }

        private object ConfigurationChanged(Message message, FQID destination, FQID sender)
        {
            IonSdsPluginLicenseHandler.UpdateCounter();
            // Nothing is sent back to the sender.
            return null;
        }
    }
}
