/*
 * Registers the Smart Client view item under the definition's view item id, with the tree node
 * image as its icon. Init and Close do nothing, and GenerateViewItemManager returns a new
 * IonSdsPluginViewItemManager on every call.
 */
using System;
using System.Drawing;
using VideoOS.Platform.Client;

namespace IonSdsPlugin.Client
{
    /// <summary>
    /// The Smart Client view item that shows the SDS item chosen for it.
    /// </summary>
    public class IonSdsPluginViewItemPlugin : ViewItemPlugin
    {
        public override Guid Id
        {
            get { return IonSdsPluginDefinition.IonSdsPluginViewItemPlugin; }
        }

        public override string Name
        {
            get { return "ALTETIX Secure Display Station"; }
        }

        public override Image Icon
        {
            get { return IonSdsPluginDefinition.TreeNodeImage; }
        }

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        public override ViewItemManager GenerateViewItemManager()
        {
            return new IonSdsPluginViewItemManager();
        }
    }
}
