/*
 * Drives the admin item manager and its IonSdsPluginUserControl through the PluginHost fixture,
 * whose Device parameters answer at 127.0.0.1. Covers the item lifecycle, the Test Connection
 * button for reachable, bad and unreachable addresses, and the write of default views when a
 * stored output count is zero. Also covers how the panel maps item properties.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IonSdsPlugin.Admin;
using VideoOS.Platform;
using Xunit;

namespace IonSdsPlugin.Tests
{
    [Collection("plugin")]
    public class ItemManagerTests
    {
        /// <summary>
        /// The fixture is kept so tests can read and seed the station's parameters.
        /// </summary>
        private readonly PluginHost _host;

        public ItemManagerTests(PluginHost host)
        {
            _host = host;
            host.Reset(EnvironmentType.Administration);
        }

        [Fact]
        public void AnItemIsCreatedEditedSavedReadBackAndDeleted()
        {
            var manager = PluginHost.NewItemManager();
            var panel = (IonSdsPluginUserControl)manager.GenerateDetailUserControl();
            int changes = 0;
            manager.ConfigurationChangedByUser += (s, e) => changes++;

            // A new item of the plugin's kind gets the defaults DisplayOutputCount "0" and
            // UseDefaultBridgeCred "True".
            Item created = manager.CreateItem(null, new FQID(Configuration.Instance.ServerFQID.ServerId, Guid.NewGuid(), IonSdsPluginDefinition.IonSdsPluginKind));
            Item stored = manager.GetItem(created.FQID);
            Assert.Equal("0", stored.Properties["DisplayOutputCount"]);
            Assert.Equal("True", stored.Properties["UseDefaultBridgeCred"]);

            manager.FillUserControl(stored);
            // The counter is cleared after filling, so only the three edits count, each raising at
            // least one change.
            changes = 0;
            panel.DisplayName = "Lobby";
            panel.Username = "operator";
            panel.UseImagingServerCred = false;
            Assert.True(changes >= 3);
            // The panel's UseImagingServerCred = false is stored under a different name, as
            // UseDefaultImagingServerCred "False".
            Assert.True(manager.ValidateAndSaveUserControl());

            Item readBack = manager.GetItems().Single();
            Assert.Equal("Lobby", readBack.Name);
            Assert.Equal("operator", readBack.Properties["Username"]);
            Assert.Equal("False", readBack.Properties["UseDefaultImagingServerCred"]);

            manager.DeleteItem(readBack);
            Assert.Empty(manager.GetItems());
            manager.ReleaseUserControl();
        }

        [Fact]
        public void TestConnectionFillsTheDeviceInformationFromTheStation()
        {
            var manager = PluginHost.NewItemManager();
            var panel = (IonSdsPluginUserControl)manager.GenerateDetailUserControl();
            // The panel is hosted in a form so its buttons and labels can be driven.
            using (Form form = PluginHost.Show(panel))
            {
                manager.FillUserControl(PluginHost.NewItem(manager, "Hall", "", "0"));
                panel.IPAddress = "127.0.0.1";
                panel.Protocol = "HTTP";
                int changes = 0;
                manager.ConfigurationChangedByUser += (s, e) => changes++;

                // The returned count is 0 for a successful test here and 1 for each failure below.
                Assert.Equal(0, PluginHost.ClosingMessageBoxes(() => PluginHost.Find<Button>(panel, "btnTestConnection").PerformClick()));
                Assert.Equal("Connected", PluginHost.Find<Label>(panel, "labelStatus").Text);
                Assert.Equal("R200", PluginHost.Find<Label>(panel, "labelModel").Text);
                Assert.Equal(_host.Device.Parameters["system.serialnum"], PluginHost.Find<Label>(panel, "labelSerialNumber").Text);
                Assert.Equal("6.8.4.0", panel.FirmwareVersion);
                // Each of the three output labels must read "Connected", matching the count of 3.
                Assert.Equal(new[] { "Connected", "Connected", "Connected" }, new[] { "labelOutput1", "labelOutput2", "labelOutput3" }.Select((n) => PluginHost.Find<Label>(panel, n).Text));
                Assert.Equal(3, panel.DisplayOutputCount);
                Assert.True(changes > 0);
            }
        }

        [Fact]
        public void TestConnectionReportsABadAddressAndAnUnreachableStation()
        {
            var manager = PluginHost.NewItemManager();
            var panel = (IonSdsPluginUserControl)manager.GenerateDetailUserControl();
            using (Form form = PluginHost.Show(panel))
            {
                manager.FillUserControl(PluginHost.NewItem(manager, "Hall", "", "0"));
                Button test = PluginHost.Find<Button>(panel, "btnTestConnection");
                panel.IPAddress = "station.local";
                // A host name instead of an IP address gives one message box and the status
                // "Unknown".
                Assert.Equal(1, PluginHost.ClosingMessageBoxes(() => test.PerformClick()));
                Assert.Equal("Unknown", PluginHost.Find<Label>(panel, "labelStatus").Text);

                panel.IPAddress = "127.0.0.2";
                panel.Protocol = "HTTP";
                Assert.Equal(1, PluginHost.ClosingMessageBoxes(() => test.PerformClick()));
                Assert.Equal("Not Connected", PluginHost.Find<Label>(panel, "labelStatus").Text);
            }
        }

        [Fact]
        public void AStoredDisplayOutputCountOfZeroWritesTheDefaultViewsAndDataSources()
        {
            var station = _host.Device.Parameters;
            // The station is seeded with non-default values and saved, so Reload later returns to
            // whatever was last saved.
            station.Set(XElement.Parse("<setparams><component name='view_2'><attributes><attribute name='name'>Old</attribute></attributes>" +
                "<component name='tile_4'><attributes><attribute name='datasource'>9</attribute></attributes></component></component>" +
                "<component name='datasource_32'><attributes><attribute name='enabled'>True</attribute></attributes></component></setparams>"), out string error);
            station.Save();

            var manager = PluginHost.NewItemManager();
            var panel = (IonSdsPluginUserControl)manager.GenerateDetailUserControl();
            using (Form form = PluginHost.Show(panel))
            {
                // A station that already has its set-up keeps its views.
                PluginHost.ClosingMessageBoxes(() => manager.FillUserControl(PluginHost.NewItem(manager, "Set up", "127.0.0.1", "3")));
                Assert.Equal("Old", station["view_2.name"]);

                // A stored count of "0" makes FillUserControl write the default views and data
                // sources.
                PluginHost.ClosingMessageBoxes(() => manager.FillUserControl(PluginHost.NewItem(manager, "New", "127.0.0.1", "0")));
                // Reload returns saved values, so the defaults below prove they were saved and not
                // only set.
                station.Reload();
                Assert.Equal("", station["view_2.name"]);
                Assert.Equal("-1", station["view_2.tile_4.datasource"]);
                Assert.Equal("False", station["datasource_32.enabled"]);
                Assert.Equal(3, panel.DisplayOutputCount);
            }
        }

        [Fact]
        public void ThePanelReadsThePropertiesAsItWritesThemAndAddsOnlyMissingDefaults()
        {
            var panel = new IonSdsPluginUserControl();
            var item = new Item(new FQID(Configuration.Instance.ServerFQID.ServerId, Guid.NewGuid(), IonSdsPluginDefinition.IonSdsPluginKind), "Gate");
            item.Properties["Username"] = "kept";
            item.Properties["UseDefaultImagingServerCred"] = "False";
            panel.FillWithDefaultValue(item);
            Assert.Equal("kept", item.Properties["Username"]);
            // Only missing keys are added: Username keeps "kept", and DisplayOutputCount gets "1",
            // unlike the "0" that CreateItem stores.
            Assert.Equal("1", item.Properties["DisplayOutputCount"]);
            Assert.Equal("True", item.Properties["UseDefaultBridgeCred"]);

            panel.FillContent(item);
            Assert.True(panel.UseDefaultBridgeCred);
            Assert.False(panel.UseImagingServerCred);
            var copy = new Item(item.FQID, "");
            panel.UpdateItem(copy);
            // UpdateItem must write back exactly the properties FillContent read, along with the
            // item's name.
            Assert.Equal(item.Properties.OrderBy((p) => p.Key), copy.Properties.OrderBy((p) => p.Key));
            Assert.Equal("Gate", copy.Name);

            // Unchecking the default credentials unlocks the station's own user name.
            Assert.True(PluginHost.Find<TextBox>(panel, "textImagingUsername").Enabled);
            // Setting the property back to true disables the text box again.
            panel.UseImagingServerCred = true;
            Assert.False(PluginHost.Find<TextBox>(panel, "textImagingUsername").Enabled);
        }
    }
}
