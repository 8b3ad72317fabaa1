/*
 * Hosts the plug-in's Management Client parts in one window: a tree, a detail panel, a
 * New/Delete/Save toolbar and a Tools > Options menu. The tree holds the plug-in node, the item
 * kind node and one node per stored item. Selecting a node fills the panel through ShowSelected.
 * New, Delete and Save go to the first item node's item manager and then rebuild the tree with
 * FillTree, whose new selection runs ShowSelected again. Save stays disabled until the manager
 * reports a user change.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IonSdsPlugin;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.License;

namespace IonSdsPluginExample
{
    /// <summary>
    /// The Management Client's part: the plug-in's top node and its items, New, Delete and Save
    /// through the item manager, and Tools > Options.
    /// </summary>
    public class ManagementClientForm : Form
    {
        private readonly PluginDefinition _definition;
        private readonly PluginParts _parts;
        private readonly ItemNode _itemNode;
        /// <summary>
        /// Image 0 is the plug-in icon and image 1 the item image; FillTree passes these indexes.
        /// </summary>
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, ImageList = new ImageList() };
        private readonly Panel _detail = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly ToolStripButton _new = new ToolStripButton("New");
        private readonly ToolStripButton _delete = new ToolStripButton("Delete");
        private readonly ToolStripButton _save = new ToolStripButton("Save");
        private readonly ToolStripStatusLabel _license = new ToolStripStatusLabel();
        /// <summary>
        /// Created by the item manager on first need and kept for every later item.
        /// </summary>
        private UserControl _itemControl;
        private Item _selectedItem;

        public ManagementClientForm(PluginDefinition definition, PluginParts parts)
        {
            _definition = definition;
            _parts = parts;
            // Only the first item node is shown; First throws when the definition registers none.
            _itemNode = parts.ItemNodes.First();
            Text = "Management Client - " + definition.Name;
            Size = new Size(1000, 900);

            var menu = new MenuStrip();
            var tools = new ToolStripMenuItem("Tools");
            tools.DropDownItems.Add("Options...", null, (s, e) => ShowOptions());
            menu.Items.Add(tools);
            var toolbar = new ToolStrip();
            toolbar.Items.AddRange(new ToolStripItem[] { _new, _delete, _save });
            _new.Click += (s, e) => NewItem();
            _delete.Click += (s, e) => DeleteItem();
            _save.Click += (s, e) => SaveItem();
            var status = new StatusStrip();
            status.Items.Add(_license);

            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(_tree);
            split.Panel2.Controls.Add(_detail);
            // The Fill split goes in before the edge-docked strips, because WinForms docks the
            // last added controls first and the Fill control takes the space they leave.
            Controls.Add(split);
            Controls.Add(toolbar);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;
            split.SplitterDistance = 260;

            // A blank 16x16 bitmap replaces a missing icon so the image indexes stay 0 and 1.
            _tree.ImageList.Images.Add(definition.Icon ?? new Bitmap(16, 16));
            _tree.ImageList.Images.Add(_itemNode.Image ?? new Bitmap(16, 16));
            _tree.AfterSelect += (s, e) => ShowSelected();
            // This is the only place that enables Save; ShowSelected disables it on each new
            // selection.
            _itemNode.ItemManager.ConfigurationChangedByUser += (s, e) => _save.Enabled = true;
            _itemNode.ItemManager.Init();

            // First throws when the definition requests no licence; only the first request is
            // shown.
            LicenseInformation license = definition.PluginLicenseRequest.First();
            _license.Text = $"{license.Name}: {(license.TrialMode ? "trial" : "licensed")}, {license.Counter} in use, expires {license.Expire:yyyy-MM-dd}";
            FillTree(null);
        }

        /// <summary>
        /// Rebuilds the tree from the item manager's items, sorted by name, and selects the node
        /// whose object id equals select. When none matches, null selects the top node and any
        /// other value selects the kind node. For example, Guid.Empty after a delete lands on the
        /// kind node unless an item has that id. Setting SelectedNode raises AfterSelect, which
        /// runs ShowSelected.
        /// </summary>
        private void FillTree(Guid? select)
        {
            _tree.Nodes.Clear();
            TreeNode top = _tree.Nodes.Add("top", _definition.Name, 0, 0);
            TreeNode kind = top.Nodes.Add("kind", _itemNode.NamePlural, 1, 1);
            foreach (Item item in _itemNode.ItemManager.GetItems().OrderBy((i) => i.Name))
            {
                TreeNode node = kind.Nodes.Add(item.FQID.ObjectId.ToString(), item.Name, 1, 1);
                node.Tag = item;
                if (item.FQID.ObjectId == select)
                    _tree.SelectedNode = node;
            }
            _tree.ExpandAll();
            if (_tree.SelectedNode == null)
                _tree.SelectedNode = select == null ? top : kind;
        }

        private void ShowSelected()
        {
            _selectedItem = _tree.SelectedNode?.Tag as Item;
            _detail.Controls.Clear();
            _delete.Enabled = _selectedItem != null;
            // What the panel reports while it is filled, a new display output count among it,
            // stays to be saved.
            _save.Enabled = false;
            _new.Enabled = _tree.SelectedNode?.Name != "top";
            if (_tree.SelectedNode?.Name == "top")
            {
                UserControl helpPage = _definition.GenerateUserControl();
                helpPage.Dock = DockStyle.Fill;
                _detail.Controls.Add(helpPage);
            }
            else if (_selectedItem != null)
            {
                if (_itemControl == null)
                    _itemControl = _itemNode.ItemManager.GenerateDetailUserControl();
                _detail.Controls.Add(_itemControl);
                // The item is read again through GetItem by its FQID, so the panel is filled from
                // the manager's copy rather than from the tree's Tag.
                _itemNode.ItemManager.FillUserControl(_itemNode.ItemManager.GetItem(_selectedItem.FQID));
            }
            else if (_itemControl != null)
            {
                _itemNode.ItemManager.ClearUserControl();
            }
        }

        private void NewItem()
        {
            // Made before CreateItem, as in ShowSelected, so the manager has its detail control
            // when it builds the item.
            if (_itemControl == null)
                _itemControl = _itemNode.ItemManager.GenerateDetailUserControl();
            Item item = _itemNode.ItemManager.CreateItem(null, new FQID(Configuration.Instance.ServerFQID.ServerId, Guid.NewGuid(), _itemNode.Kind));
            FillTree(item.FQID.ObjectId);
        }

        private void DeleteItem()
        {
            if (_selectedItem != null && MessageBox.Show($"Delete {_selectedItem.Name}?", Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                _itemNode.ItemManager.DeleteItem(_selectedItem);
                _itemNode.ItemManager.ClearUserControl();
                FillTree(Guid.Empty);
            }
        }

        private void SaveItem()
        {
            // The tree is rebuilt only after a save the manager accepts; reselecting the item runs
            // ShowSelected, which disables Save again.
            if (_selectedItem != null && _itemNode.ItemManager.ValidateAndSaveUserControl())
                FillTree(_selectedItem.FQID.ObjectId);
        }

        /// <summary>
        /// Shows each options page in its own modal dialog, one after the other. OK saves the
        /// page's changes, Cancel closes its control unsaved, and the page is closed either way. At
        /// the end ShowSelected refreshes the panel and disables Save.
        /// </summary>
        private void ShowOptions()
        {
            foreach (ToolsOptionsDialogPlugin page in _parts.ToolsOptionsDialogPlugins)
            {
                page.Init();
                ToolsOptionsDialogUserControl control = page.GenerateUserControl();
                control.Init();
                using (var dialog = new Form { Text = "Options - " + page.Name, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, StartPosition = FormStartPosition.CenterParent })
                {
                    var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
                    var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Anchor = AnchorStyles.Right };
                    var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                    var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                    buttons.Controls.AddRange(new Control[] { cancel, ok });
                    layout.Controls.AddRange(new Control[] { control, buttons });
                    dialog.Controls.Add(layout);
                    dialog.AcceptButton = ok;
                    dialog.CancelButton = cancel;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        page.SaveChanges();
                    else
                        control.Close();
                }
                page.Close();
            }
            ShowSelected();
        }
    }
}
