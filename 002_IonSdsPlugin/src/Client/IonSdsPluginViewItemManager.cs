using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace IonSdsPlugin.Client
{
    /// <summary>
    /// The view item manager is responsible for creating instances of your view item UI in Smart Client
    /// </summary>
    public class IonSdsPluginViewItemManager : ViewItemManager
    {
        // The stored key keeps its text, so view items saved under it still load.
        private const string SdsIdPropertyKey = "SomeIdPropertyKey";

        private Guid _sdsId;
        private List<Item> _configItems;

        public override void PropertiesLoaded()
        {
            // this function is called after all properties is loaded, and allows custom actions
            string text = GetProperty(SdsIdPropertyKey);
            // Loaded before SdsId is assigned, so that the setter can look up the name from these
            // items.
            _configItems = Configuration.Instance.GetItemConfigurations(IonSdsPluginDefinition.IonSdsPluginPluginId, null, IonSdsPluginDefinition.IonSdsPluginKind);
            // With no stored id or no config items, SdsId stays Guid.Empty and SdsName stays
            // null. Malformed stored text makes the Guid constructor throw.
            if (text != null && _configItems != null)
            {
                SdsId = new Guid(text);
            }
        }

        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            return new IonSdsPluginViewItemWpfUserControl(this);
        }

        public override PropertiesWpfUserControl GeneratePropertiesWpfUserControl()
        {
            return new IonSdsPluginPropertiesWpfUserControl(this);
        }

        public List<Item> ConfigItems
        {
            get => _configItems;
        }

        public Guid SdsId
        {
            get => _sdsId;
            set
            {
                _sdsId = value;
                // Stored as text, so PropertiesLoaded can parse it back with new Guid.
                SetProperty(SdsIdPropertyKey, _sdsId.ToString());

                if (_configItems != null)
                {
                    foreach (Item item in _configItems)
                    {
                        // If nothing matches, SdsName keeps its previous value. If several items
                        // match, the last one wins.
                        if (item.FQID.ObjectId == _sdsId)
                        {
                            this.SdsName = item.Name;
                        }
                    }
                }
                // Saves on every assignment, including the one made while properties load.
                SaveProperties();
            }
        }

        /// <summary>
        /// Never saved. It is only rebuilt when SdsId is set.
        /// </summary>
        public string SdsName
        {
            get;
            set;
        }
    }
}
