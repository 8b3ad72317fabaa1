using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace IonSdsPlugin.Client
{
    /// <summary>
    /// The view item manager is responsible for creating instances of your view item UI in Smart Client
    /// </summary>
    public class IonSdsPluginWorkSpaceViewItemManager : ViewItemManager
    {
        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            // A new control is built on each call, and it receives no reference to this manager.
            return new IonSdsPluginWorkSpaceViewItemWpfUserControl();
        }
    }
}
