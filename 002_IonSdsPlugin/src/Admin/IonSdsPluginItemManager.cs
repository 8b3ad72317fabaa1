using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;

namespace IonSdsPlugin.Admin
{
    /// <summary>
    /// Manages the SDS items of the Management Client: its detail panel is an
    /// IonSdsPluginUserControl, and the items are kept in the host configuration under the plug-in
    /// id.
    /// </summary>
    public class IonSdsPluginItemManager : ItemManager
    {
        private readonly Guid _kind;
        private IonSdsPluginUserControl _userControl;
        private Item _currentItem;

        public IonSdsPluginItemManager(Guid kind)
        {
            _kind = kind;
        }

        public override UserControl GenerateDetailUserControl()
        {
            _userControl = new IonSdsPluginUserControl();
            _userControl.ConfigurationChangedByUser += ConfigurationChangedByUserHandler;
            return _userControl;
        }

        public override void ReleaseUserControl()
        {
            if (_userControl != null)
            {
                _userControl.ConfigurationChangedByUser -= ConfigurationChangedByUserHandler;
                _userControl = null;
            }
        }

        /// <summary>
        /// Missing properties get their defaults before the panel reads them.
        /// </summary>
        public override void FillUserControl(Item item)
        {
            _currentItem = item;
            if (_userControl != null)
            {
                _userControl.FillWithDefaultValue(item);
                _userControl.FillContent(item);
            }
        }

        public override void ClearUserControl()
        {
            _currentItem = null;
            _userControl?.ClearContent();
        }

        public override bool ValidateAndSaveUserControl()
        {
            if (_userControl != null && _currentItem != null)
            {
                _userControl.UpdateItem(_currentItem);
                Configuration.Instance.SaveItemConfiguration(IonSdsPluginDefinition.IonSdsPluginPluginId, _currentItem);
            }
            return true;
        }

        /// <summary>
        /// A new item is stored with the values of a cleared panel, so its display output count is
        /// 0 and the station gets its default set-up once its address is saved.
        /// </summary>
        public override Item CreateItem(Item parentItem, FQID suggestedFQID)
        {
            _currentItem = new Item(suggestedFQID, "");
            IonSdsPluginUserControl panel = _userControl ?? new IonSdsPluginUserControl();
            panel.ClearContent();
            panel.UpdateItem(_currentItem);
            _currentItem.Name = "ALTETIX Secure Display Station";
            Configuration.Instance.SaveItemConfiguration(IonSdsPluginDefinition.IonSdsPluginPluginId, _currentItem);
            return _currentItem;
        }

        public override void DeleteItem(Item item)
        {
            if (item != null)
            {
                Configuration.Instance.DeleteItemConfiguration(IonSdsPluginDefinition.IonSdsPluginPluginId, item);
            }
        }

        public override List<Item> GetItems()
        {
            return Configuration.Instance.GetItemConfigurations(IonSdsPluginDefinition.IonSdsPluginPluginId, null, _kind);
        }

        public override Item GetItem(FQID fqid)
        {
            return Configuration.Instance.GetItemConfiguration(IonSdsPluginDefinition.IonSdsPluginPluginId, _kind, fqid.ObjectId);
        }
    }
}
