/*
 * Exercises the plug-in's options page, its mode selection and its licence handling against the
 * shared host configuration. Each test starts from an emptied configuration file in the
 * Administration environment. It writes options or reserved licences through the platform's
 * Configuration and license manager, then reads them back through the plug-in's helpers and
 * licence handler. The licence tests create their items first and call
 * IonSdsPluginLicenseHandler.Init afterwards, so the handler sees those items. Item panels are
 * built with GenerateDetailUserControl and filled with an item saved by PluginHost.NewItem.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IonSdsPlugin.Admin;
using IonSdsPlugin.Background;
using VideoOS.Platform;
using VideoOS.Platform.License;
using Xunit;

namespace IonSdsPlugin.Tests
{
    /// <summary>
    /// Joining the plugin collection gives these tests the single PluginHost fixture. By xUnit's
    /// rules it also runs them one at a time with the rest of that collection, which matters
    /// because they all change the global EnvironmentManager and the same configuration file.
    /// </summary>
    [Collection("plugin")]
    public class OptionsAndLicenseTests
    {
        private const string Bridge = "Milestone Open Network Bridge";
        private const string Imaging = "Imaging Server";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test begins with the configuration
        /// file deleted and the environment set back to Administration; tests that need the Event
        /// Server switch it afterwards.
        /// </summary>
        public OptionsAndLicenseTests(PluginHost host)
        {
            host.Reset(EnvironmentType.Administration);
        }

        [Fact]
        public void OptionsAreLoadedChangedAndSavedAndTheStoredModeDecides()
        {
            var page = new IonSdsPluginToolsOptionDialogPlugin();
            var options = (IonSdsPluginToolsOptionDialogUserControl)page.GenerateUserControl();
            // Before anything is saved, the page shows port 554 and Imaging Server as the mode.
            Assert.Equal("554", options.BridgeRtspPort);
            Assert.Equal(Imaging, options.CurrentMode);

            options.CurrentMode = Bridge;
            options.BridgeIPAddress = "127.0.0.1";
            options.BridgeDefaultUsername = "bridge";
            // SaveChanges writes the control's values to the configuration, which GetCurrentMode
            // then reads back.
            Assert.True(page.SaveChanges());
            Assert.Equal(Bridge, IonSdsPluginHelper.GetCurrentMode());

            // A freshly generated control reloads from the saved options, showing the values
            // persisted rather than lingering in the old control.
            options = (IonSdsPluginToolsOptionDialogUserControl)page.GenerateUserControl();
            Assert.Equal("bridge", options.BridgeDefaultUsername);
            Assert.Equal(Bridge, options.CurrentMode);

            // Imaging Server chosen over the bridge set-up stays chosen, in the options and in the
            // item panels.
            options.CurrentMode = Imaging;
            page.SaveChanges();
            Assert.Equal(Imaging, ((IonSdsPluginToolsOptionDialogUserControl)page.GenerateUserControl()).CurrentMode);
            var manager = PluginHost.NewItemManager();
            var panel = manager.GenerateDetailUserControl();
            // Filling the item panel applies the stored mode: with Imaging Server stored, the
            // imaging group is enabled and the bridge group disabled, even though bridge settings
            // exist.
            manager.FillUserControl(PluginHost.NewItem(manager, "Gate", "", "0"));
            Assert.True(PluginHost.Find<GroupBox>(panel, "imagingServerBox").Enabled);
            Assert.False(PluginHost.Find<GroupBox>(panel, "bridgeBox").Enabled);
        }

        [Fact]
        public void WithNoStoredModeTheBridgeSettingsDecideAndTheItemPanelWarnsUntilTheyAreSet()
        {
            var manager = PluginHost.NewItemManager();
            var panel = manager.GenerateDetailUserControl();
            // The panel must sit in a shown form, because a WinForms control reports Visible as
            // false while its parent is hidden; the using block disposes the form afterwards.
            using (Form form = PluginHost.Show(panel))
            {
                manager.FillUserControl(PluginHost.NewItem(manager, "Gate", "", "0"));
                Assert.True(PluginHost.Find<Label>(panel, "labelWarning").Visible);
            }

            // With no stored mode, an IP address alone still gives Imaging Server; only once the
            // RTSP port is also saved does the mode become the bridge.
            Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeIPAddressPropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", "127.0.0.1"));
            Assert.Equal(Imaging, IonSdsPluginHelper.GetCurrentMode());
            Configuration.Instance.SaveOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeRtspPortPropertyId, false, IonSdsPluginHelper.ToXml("ToolsOption", "554"));
            Assert.Equal(Bridge, IonSdsPluginHelper.GetCurrentMode());
        }

        [Fact]
        public void WithNoLicenseATrialCountsTheItemsForThirtyDays()
        {
            var manager = PluginHost.NewItemManager();
            PluginHost.NewItem(manager, "A", "", "0");
            PluginHost.NewItem(manager, "B", "", "0");
            IonSdsPluginLicenseHandler.Init();

            // With no reserved licence, the definition requests exactly one trial licence. Its
            // Counter is the two items made before Init, and it expires thirty days on, checked as
            // between 29.9 and 30 days from now.
            LicenseInformation trial = new IonSdsPluginDefinition().PluginLicenseRequest.Single();
            Assert.True(trial.TrialMode);
            Assert.Equal(2, trial.Counter);
            Assert.InRange((trial.Expire - DateTime.UtcNow).TotalDays, 29.9, 30);
            // The trial allows up to ten activated items and keeps CopyViewToSds active.
            Assert.Equal(10, IonSdsPluginLicenseHandler.GetMaxActivatedCount());
            Assert.True(IonSdsPluginLicenseHandler.IsCurrent());
            Assert.True(IonSdsPluginLicenseHandler.IsFeatureActive(IonSdsPluginFeature.CopyViewToSds));
            // Outside the Event Server the trial is not stored.
            Assert.Null(EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.GetLicenseInformation(IonSdsPluginDefinition.IonSdsPluginPluginId, IonSdsPluginDefinition.IonSdsPluginLicenseId));
        }

        /// <summary>
        /// Saves a reserved non-trial licence for the plug-in and re-initialises the handler so it
        /// reads that licence. expiredDaysAgo is subtracted from now, so -5 gives a licence valid
        /// for five more days and 10 one that lapsed ten days ago.
        /// </summary>
        private static void Reserve(int expiredDaysAgo, string customData)
        {
            EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager.SaveLicenseInformation(new LicenseInformation
            {
                PluginId = IonSdsPluginDefinition.IonSdsPluginPluginId,
                LicenseType = IonSdsPluginDefinition.IonSdsPluginLicenseId,
                Name = IonSdsPluginDefinition.IonSdsPluginLicenseName,
                Expire = DateTime.UtcNow.AddDays(-expiredDaysAgo),
                CustomData = customData,
                TrialMode = false
            });
            IonSdsPluginLicenseHandler.Init();
        }

        [Fact]
        public void FeatureLevelsComeFromTheCustomData()
        {
            // Level 0 keeps Licensing active but not CopyViewToSds.
            Reserve(-5, "featuresetlevel=0;generated=2026-01-01");
            Assert.True(IonSdsPluginLicenseHandler.IsFeatureActive(IonSdsPluginFeature.Licensing));
            Assert.False(IonSdsPluginLicenseHandler.IsFeatureActive(IonSdsPluginFeature.CopyViewToSds));

            // Keys match without regard to case and are stored lower-case; the empty segment is
            // skipped, and the segment with two equals signs is dropped. Level 2 enables
            // CopyViewToSds.
            Reserve(-5, "FeatureSetLevel=2;;odd=a=b");
            Assert.Equal("2", IonSdsPluginLicenseHandler.GetCustomDataFields()["featuresetlevel"]);
            Assert.False(IonSdsPluginLicenseHandler.GetCustomDataFields().ContainsKey("odd"));
            Assert.True(IonSdsPluginLicenseHandler.IsFeatureActive(IonSdsPluginFeature.CopyViewToSds));

            // A non-numeric level still enables CopyViewToSds.
            Reserve(-5, "featuresetlevel=high");
            Assert.True(IonSdsPluginLicenseHandler.IsFeatureActive(IonSdsPluginFeature.CopyViewToSds));
            // A reserved licence that no licence server activated allows the trial count.
            Assert.Equal(10, IonSdsPluginLicenseHandler.GetMaxActivatedCount());
        }

        [Fact]
        public void AnExpiredLicenseHasAGracePeriodAsLongAsTheTrial()
        {
            // Ten days past expiry is no longer current but is inside the grace period; thirty-one
            // days is past it, one day beyond the thirty-day trial length.
            Reserve(10, "featuresetlevel=1");
            Assert.False(IonSdsPluginLicenseHandler.IsCurrent());
            Assert.True(IonSdsPluginLicenseHandler.IsInGracePeriod());
            Assert.False(IonSdsPluginLicenseHandler.IsGracePeriodExpired());

            Reserve(31, "featuresetlevel=1");
            Assert.False(IonSdsPluginLicenseHandler.IsInGracePeriod());
            Assert.True(IonSdsPluginLicenseHandler.IsGracePeriodExpired());
        }

        [Fact]
        public void TheEventServersBackgroundPluginSavesTheCounterOfTheItems()
        {
            // This is set after the constructor's reset so that the Service environment applies;
            // the background plug-in targets only that environment.
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Service;
            var manager = PluginHost.NewItemManager();
            PluginHost.NewItem(manager, "A", "", "0");
            PluginHost.NewItem(manager, "B", "", "0");
            IonSdsPluginLicenseHandler.Init();
            // Re-reads the reserved licence on each call, so each assertion sees the counter
            // stored at that moment.
            Func<int> savedCounter = () => EnvironmentManager.Instance.LicenseManager.ReservedLicenseManager
                .GetLicenseInformation(IonSdsPluginDefinition.IonSdsPluginPluginId, IonSdsPluginDefinition.IonSdsPluginLicenseId).Counter;

            var background = new IonSdsPluginBackgroundPlugin();
            Assert.Equal(new[] { EnvironmentType.Service }, background.TargetEnvironments.ToArray());
            // Init stores the count of existing items; after that, each added or deleted item
            // updates the stored counter.
            background.Init();
            Assert.Equal(2, savedCounter());

            PluginHost.NewItem(manager, "C", "", "0");
            Assert.Equal(3, savedCounter());
            manager.DeleteItem(manager.GetItems().First());
            Assert.Equal(2, savedCounter());

            // After Close the background plug-in stops tracking, so adding item D leaves the
            // stored counter at two.
            background.Close();
            PluginHost.NewItem(manager, "D", "", "0");
            Assert.Equal(2, savedCounter());
        }
    }
}
