using System;
using VideoOS.Platform.Client;

namespace IonSdsPlugin.Client
{
    /// <summary>
    /// The Smart Client side panel that sends the selected view to an SDS display output.
    /// </summary>
    public class IonSdsPluginSidePanelPlugin : SidePanelPlugin
    {
        public override Guid Id
        {
            get { return IonSdsPluginDefinition.IonSdsPluginSidePanel; }
        }

        public override string Name
        {
            get { return "ALTETIX"; }
        }

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        public override SidePanelWpfUserControl GenerateWpfUserControl()
        {
            return new IonSdsPluginSidePanelWpfUserControl();
        }
    }
}
