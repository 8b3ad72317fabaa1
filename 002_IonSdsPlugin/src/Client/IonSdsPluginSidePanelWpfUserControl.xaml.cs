/*
 * Lets a Smart Client user choose one display output of a configured SDS and push the currently
 * selected Smart Client view to it through IonApiClient. Loading the picker starts up to
 * c_MaxBackgroundWorker background workers. Each worker asks one SDS for its firmware version, and
 * each completion takes the next item from the shared m_SdsList under m_LockListAccess. A
 * supported device gets one SdsDisplayOutputOption per display output, added on the UI thread. The
 * editable combo box also serves as a search box: typing filters the sorted DeviceOptionsView and
 * keeps Send disabled until a real item is chosen. Sending checks layout size and license limits,
 * loads bridge or imaging-server settings, clears the output's view and its 16 datasources,
 * configures them for the current mode, then applies and saves the parameters on the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Data;
using IonApi;

namespace IonSdsPlugin.Client
{
    /// <summary>
    /// Interaction logic for IonSdsPluginSidePanelWpfUserControl.xaml
    /// </summary>
    public partial class IonSdsPluginSidePanelWpfUserControl : SidePanelWpfUserControl
    {
        /// <summary>
        /// Guards m_SdsList, because both the initial populate pass and every worker completion
        /// remove items from it.
        /// </summary>
        private object m_LockListAccess = new object();
        /// <summary>
        /// SDS items still waiting to be queried. Items are always taken from the end, so the
        /// sorted list is fetched in reverse order.
        /// </summary>
        private List<Item> m_SdsList = new List<Item>();
        /// <summary>
        /// The populate pass starts at most this many workers. Later workers start only one per
        /// completion, so no more than this many fetches run at once.
        /// </summary>
        internal const int c_MaxBackgroundWorker = 10;
        /// <summary>
        /// Number of fetch workers started but not yet completed, changed only with Interlocked.
        /// PopulateSdsList does nothing while this is nonzero, so a refresh during a fetch is
        /// ignored.
        /// </summary>
        private int m_CurrentBackgroundWorker = 0;
        /// <summary>
        /// Backing collection for the device selector. Each entry is one display output of one SDS
        /// that answered with a supported firmware version.
        /// </summary>
        private readonly ObservableCollection<SdsDisplayOutputOption> m_DeviceOptions = new ObservableCollection<SdsDisplayOutputOption>();
        /// <summary>
        /// Default collection view over m_DeviceOptions, sorted by DisplayName. Search mode sets
        /// and clears its Filter.
        /// </summary>
        private readonly ICollectionView m_DeviceOptionsView;

        /// <summary>
        /// Token returned by RegisterReceiver, kept so that Close can unregister the same receiver.
        /// </summary>
        private object m_selectedViewChangedHandler;
        /// <summary>
        /// Static, so it is shared by every instance of the panel. It holds the last view reported
        /// by the Smart Client and stays null until the first message arrives, in which case
        /// sending does nothing.
        /// </summary>
        private static ViewAndLayoutItem m_selectedView;

        /// <summary>
        /// Bridge and imaging-server settings are loaded by GetBridgeConfig at the start of each
        /// send, so changes to the options take effect on the next send.
        /// </summary>
        private string m_BridgeIPAddress = "";
        private int m_BridgePort = 554;
        private string m_BridgeDefaultUsername = "";
        private string m_BridgeDefaultPassword = "";
        private string m_ImagingServerDefaultUsername = "";
        private string m_ImagingServerDefaultPassword = "";
        /// <summary>
        /// Compared with two exact mode strings in SendViewToSDS. If it matches neither, the output
        /// is only cleared.
        /// </summary>
        private string m_CurrentMode = "";
        /// <summary>
        /// Recomputed on each imaging-server send from the device firmware. It decides whether the
        /// source URI ends with the live stream id.
        /// </summary>
        private bool m_SendStreamIdInUri = false;
        /// <summary>
        /// When false, the stream address is replaced by the first IPv4 address of the server host
        /// name instead of the name itself.
        /// </summary>
        private bool m_UseDnsForAddress = false;
        /// <summary>
        /// True while the combo box text is a search rather than a chosen item. Sending is refused
        /// while it is set. It starts true because nothing is selected yet.
        /// </summary>
        private bool m_IsSearching = true;
        /// <summary>
        /// Re-entrancy guard. It is set while this code changes the combo box itself, so that
        /// TextChanged and SelectionChanged ignore the events those changes raise.
        /// </summary>
        private bool m_UpdatingSelector = false;
        /// <summary>
        /// Makes Init and Close idempotent, so the receiver and input hook are registered once and
        /// removed once.
        /// </summary>
        private bool m_IsInitialized = false;
        /// <summary>
        /// Widest measured option text plus 50, used to widen the drop-down beyond the combo box.
        /// It is reset to 0 on each populate pass.
        /// </summary>
        private double m_DeviceDropDownContentWidth;

        public IonSdsPluginSidePanelWpfUserControl()
        {
            // The readonly view must be assigned in the constructor. Sorting is added before
            // InitializeComponent, so the view is complete when the XAML content is built.
            m_DeviceOptionsView = CollectionViewSource.GetDefaultView(m_DeviceOptions);
            // Because of this sort, options appear alphabetically whatever order the workers
            // finish in.
            m_DeviceOptionsView.SortDescriptions.Add(new SortDescription(nameof(SdsDisplayOutputOption.DisplayName), ListSortDirection.Ascending));
            InitializeComponent();
        }

        /// <summary>
        /// Public so markup can bind to it. Code-behind searches through this view, not through
        /// m_DeviceOptions, so the sort and filter apply.
        /// </summary>
        public ICollectionView DeviceOptionsView
        {
            get { return m_DeviceOptionsView; }
        }

        /// <summary>
        /// Gets called when the SidePanel is initialized
        /// </summary>
        public override void Init()
        {
            // Registration happens only once, even if Init runs again after the panel is shown
            // again.
            if (m_IsInitialized == false)
            {
                // Receives Smart Client selected-view-changed messages. NewEventHandler keeps the
                // latest view for the next send.
                m_selectedViewChangedHandler = EnvironmentManager.Instance.RegisterReceiver(NewEventHandler, new MessageIdFilter("SmartClient.SelectedViewChangedIndication"));
                // PreProcessInput is process-wide. This handler drops focus from the combo box
                // when the user clicks outside it.
                InputManager.Current.PreProcessInput += InputManager_PreProcessInput;
                m_IsInitialized = true;
            }

            // SelectedIndex is -1 both on first open and while a search is in progress. Either
            // case reloads the list; an existing selection is kept.
            if (comboDevices.SelectedIndex == -1)
            {
                PopulateSdsList();
            }
        }

        public override void Close()
        {
            // Close without a prior Init, or a second Close, does nothing.
            if (m_IsInitialized == false)
            {
                return;
            }

            // Undoes Init's registrations. A handler left on the process-wide InputManager would
            // keep this control referenced and reacting after close.
            InputManager.Current.PreProcessInput -= InputManager_PreProcessInput;
            EnvironmentManager.Instance.UnRegisterReceiver(m_selectedViewChangedHandler);
            m_selectedViewChangedHandler = null;
            m_IsInitialized = false;
        }

        /// <summary>
        /// Stores the view selected in the Smart Client.
        /// </summary>
        public object NewEventHandler(VideoOS.Platform.Messaging.Message message, FQID destination, FQID sender)
        {
            // Replaces the shared static view that the next send uses. Nothing else is done with
            // the message.
            m_selectedView = (ViewAndLayoutItem)message.Data;
            return null;
        }

        /// <summary>
        ///  Update comboBox with SDS configurations from configuration.
        /// </summary>
        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloads this plug-in's item configuration first, so SDS items added or edited
            // elsewhere appear. PopulateSdsList still skips the reload if fetch workers are
            // running.
            Configuration.Instance.RefreshConfiguration(IonSdsPluginDefinition.IonSdsPluginKind);
            PopulateSdsList();
        }

        // Send view configuration.
        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            var selectedDevice = comboDevices.SelectedItem as SdsDisplayOutputOption;
            // Sends only when a real option is selected outside search mode. SendViewToSDS then
            // also returns silently if no view has been reported yet.
            if (!m_IsSearching && selectedDevice != null) SendViewToSDS(m_selectedView, selectedDevice.Sds, selectedDevice.DisplayOutput);
        }

        private void comboDevices_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores text changes caused by this code's own updates to the selector.
            if (m_UpdatingSelector) return;

            // The event bubbles up from the combo box's inner editable text box. Only that box's
            // changes are handled.
            var textBox = e.OriginalSource as TextBox;
            if (textBox == null) return;

            var searchText = textBox.Text;
            var caretIndex = textBox.CaretIndex;
            var selectedDevice = comboDevices.SelectedItem as SdsDisplayOutputOption;
            // When an item is selected, WPF writes its DisplayName into the text. That text must
            // not start a new search. For example, choosing "Lobby" sets the text to "Lobby" and
            // the selection stays.
            if (!m_IsSearching && selectedDevice != null && string.Equals(selectedDevice.DisplayName, searchText, StringComparison.CurrentCulture)) return;

            // Entering search mode clears the selection, which makes the combo box rewrite its
            // text. RestoreSearchText then puts back the typed text and caret position.
            EnterSearchMode(searchText);
            RestoreSearchText(textBox, searchText, caretIndex);
        }

        private void comboDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores null selections, which search mode sets, and selections changed by this
            // code.
            if (m_UpdatingSelector || !(comboDevices.SelectedItem is SdsDisplayOutputOption)) return;

            // A real selection ends search mode, enables Send, and removes the filter so the full
            // list shows next time.
            m_IsSearching = false;
            buttonSend.IsEnabled = true;
            m_DeviceOptionsView.Filter = null;
        }

        private void comboDevices_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter during a search selects the first entry of the filtered, sorted view. For
            // example, typing "output 2" with "Hall - Display Output 2" and "Lobby - Display
            // Output 2" picks the Hall entry.
            if (e.Key != Key.Return || !m_IsSearching) return;

            var firstMatch = m_DeviceOptionsView.Cast<SdsDisplayOutputOption>().FirstOrDefault();
            // With no match, the key is left unhandled.
            if (firstMatch == null) return;

            comboDevices.SelectedItem = firstMatch;
            comboDevices.IsDropDownOpen = false;
            // Marked handled so the combo box does not also process the Enter key.
            e.Handled = true;
        }

        private void comboDevices_DropDownOpened(object sender, EventArgs e)
        {
            // Deferred to Loaded priority so the popup exists and has its template applied before
            // it is resized.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(ResizeDeviceDropDown));
        }

        private void ResizeDeviceDropDown()
        {
            // Applies the template so FindName can locate the popup even before the first render.
            comboDevices.ApplyTemplate();
            var popup = comboDevices.Template.FindName("PART_Popup", comboDevices) as Popup;
            var popupContent = popup?.Child as FrameworkElement;
            if (popupContent == null) return;

            // Width is the larger of the combo box width and the widest option, capped at the work
            // area width minus 20. For example, a 150 wide box with a 260 wide option gives 260.
            var width = Math.Max(comboDevices.ActualWidth, m_DeviceDropDownContentWidth);
            width = Math.Min(width, SystemParameters.WorkArea.Width - 20);

            // Both the popup and its child are set, so the content does not keep a narrower width
            // of its own.
            popup.Width = width;
            popupContent.Width = width;
        }

        private void comboDevices_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus leaves, the text is left with no highlighted selection and the caret at
            // the end.
            ClearDeviceSearchTextSelection();
        }

        private void InputManager_PreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            // Handles only mouse-down input while keyboard focus is inside the combo box. All
            // other application input returns here at once.
            if (!comboDevices.IsKeyboardFocusWithin || !(e.StagingItem.Input is MouseButtonEventArgs mouseEvent) || mouseEvent.RoutedEvent != Mouse.PreviewMouseDownEvent) return;

            var mouseTarget = mouseEvent.OriginalSource as DependencyObject;
            // A click counts as inside if it lands on the combo box or on anything inside one of
            // its item containers, which covers the rows of the separate popup.
            var clickedSelectorArea = comboDevices.IsMouseOver || mouseTarget != null && ItemsControl.ContainerFromElement(comboDevices, mouseTarget) != null;
            if (!clickedSelectorArea)
            {
                // A click elsewhere clears the text selection and removes keyboard focus, so the
                // combo box stops receiving typing.
                ClearDeviceSearchTextSelection();
                Keyboard.ClearFocus();
            }
        }

        private void ClearDeviceSearchTextSelection()
        {
            // Returns silently if the template has no editable text box.
            var selectorTextBox = GetSelectorTextBox();
            if (selectorTextBox == null) return;

            selectorTextBox.SelectionLength = 0;
            // Puts the caret at the end of whatever text is present.
            selectorTextBox.CaretIndex = selectorTextBox.Text.Length;
        }

        private void EnterSearchMode(string searchText)
        {
            // Search mode disables Send until a real option is chosen again.
            m_IsSearching = true;
            buttonSend.IsEnabled = false;
            // Clearing SelectedItem raises SelectionChanged and rewrites the text. The guard makes
            // the handlers ignore both.
            m_UpdatingSelector = true;
            try
            {
                comboDevices.SelectedItem = null;
                // The filter captures searchText. Empty text matches every option; otherwise it is
                // a case-insensitive substring match, so "lob" matches "Lobby - Display Output 1".
                m_DeviceOptionsView.Filter = item =>
                {
                    return string.IsNullOrEmpty(searchText)
                        || ((SdsDisplayOutputOption)item).DisplayName.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
                };
            }
            finally
            {
                m_UpdatingSelector = false;
            }

            // The drop-down opens only when at least one option matches, and closes when none
            // match.
            comboDevices.IsDropDownOpen = !m_DeviceOptionsView.IsEmpty;
        }

        private void RestoreSearchText(TextBox textBox, string searchText, int caretIndex)
        {
            m_UpdatingSelector = true;
            try
            {
                // Ordinal comparison means even a case-only difference is written back.
                if (!string.Equals(textBox.Text, searchText, StringComparison.Ordinal))
                {
                    textBox.Text = searchText;
                }

                // The caret is clamped to the text length. For example, caret 5 with text "abc"
                // becomes 3.
                textBox.CaretIndex = Math.Min(caretIndex, searchText.Length);
                textBox.SelectionLength = 0;
            }
            finally
            {
                m_UpdatingSelector = false;
            }
        }

        /// <summary>
        /// Returns the selector to an empty search state before a reload: nothing selected, empty
        /// text, no filter, Send disabled.
        /// </summary>
        private void ResetDeviceSelector()
        {
            m_IsSearching = true;
            buttonSend.IsEnabled = false;
            m_UpdatingSelector = true;
            try
            {
                comboDevices.SelectedItem = null;
                comboDevices.Text = string.Empty;
                m_DeviceOptionsView.Filter = null;
            }
            finally
            {
                m_UpdatingSelector = false;
            }
        }

        private TextBox GetSelectorTextBox()
        {
            // Applies the template so PART_EditableTextBox can be found. The result is null if
            // there is no template or the part is missing.
            comboDevices.ApplyTemplate();
            return comboDevices.Template?.FindName("PART_EditableTextBox", comboDevices) as TextBox;
        }

        /// <summary>
        ///  Update SDS comboBox with configurations from configuration.
        /// </summary>
        private void PopulateSdsList()
        {
            try
            {
                // Runs only when no fetch worker is outstanding. A refresh while devices are still
                // being queried is therefore skipped without a message.
                if (m_CurrentBackgroundWorker == 0)
                {
                    var SdsFolders = Configuration.Instance.GetItemsByKindSorted(IonSdsPluginDefinition.IonSdsPluginKind);

                    lock (m_LockListAccess)
                    {
                        // Uses the children of the first folder of the plug-in kind as the SDS
                        // list. An empty folder list throws, which the catch below reports.
                        m_SdsList = SdsFolders[0].GetChildrenSorted();
                        // Selector, options and measured width are reset before any worker starts,
                        // so only results from this pass are shown.
                        ResetDeviceSelector();
                        m_DeviceOptions.Clear();
                        m_DeviceDropDownContentWidth = 0;

                        // Starts up to c_MaxBackgroundWorker workers from the end of the list.
                        // With 25 items, 10 start now and the other 15 start one per completion.
                        // With 3 items, only 3 start.
                        for (var i = 0; i < c_MaxBackgroundWorker; i++)
                        {
                            if (m_SdsList.Count > 0)
                            {
                                var sdsItem = m_SdsList[m_SdsList.Count - 1];
                                m_SdsList.RemoveAt(m_SdsList.Count - 1);
                                CreateAndStartSdsFetchWorker(sdsItem);
                            }
                        }

                    }
                }
            }
            catch
            {
                // Any failure while reading the configuration or starting workers ends in this one
                // generic message.
                MessageBox.Show("An unexpected error occured while refreshing the plug-in configuration.", "ALTETIX");
            }
        }

        private BackgroundWorker CreateAndStartSdsFetchWorker(Item item)
        {
            // Incremented before RunWorkerAsync, so the count is already nonzero however quickly
            // the worker finishes.
            Interlocked.Increment(ref m_CurrentBackgroundWorker);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoWorkSdsFetch;
            worker.RunWorkerCompleted += RunWorkerCompletedSdsFetch;
            worker.RunWorkerAsync(item);
            return worker;
        }

        private void DoWorkSdsFetch(object sender, DoWorkEventArgs e)
        {
            // Runs on a background thread; the argument is the SDS item passed to RunWorkerAsync.
            var sdsItem = e.Argument as VideoOS.Platform.Item;

            try
            {
                // Get DisplayOutputCount if it has been changed by user from default config value.
                var displayOutputCount = Convert.ToInt32(sdsItem.Properties["DisplayOutputCount"]);

                // Attempt to GET /system.firmwareversion from the SDS device.
                var apiClient = new IonApiClient()
                {
                    Protocol = sdsItem.Properties["Protocol"] == "HTTP" ? IonApiProtocol.HTTP : IonApiProtocol.HTTPS,
                    DeviceAddress = IPAddress.Parse(sdsItem.Properties["IPAddress"]),
                    DevicePort = sdsItem.Properties["Protocol"] == "HTTP" ? (ushort)80 : (ushort)443,
                    Username = sdsItem.Properties["Username"],
                    Password = sdsItem.Properties["Password"],
                };

                // Fetches only the firmware version parameter and then reads it from the client's
                // indexer. The port follows the protocol: 80 for "HTTP", 443 for any other value.
                var apiCallStatus = apiClient.ParamList("system.firmwareversion", 2000);
                // Read whatever the call status; it is used only when the call completed.
                var version = apiClient["system.firmwareversion"];

                // Only supported versions will be added to the SDS comboBox.
                if (apiCallStatus == IonApiCallStatus.Completed && IonSdsPluginHelper.IsSupportedVersion(version))
                {
                    // Options are added on the UI thread through the Dispatcher, because the bound
                    // ObservableCollection must be changed there. m_DeviceDropDownContentWidth is
                    // also read on that thread when resizing.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // One option per output, numbered from 1; a count of 0 or less adds
                        // nothing. With a count of 3, names look like "Lobby - Display Output 2";
                        // with a count of 1, just "Lobby".
                        for (var displayOutput = 1; displayOutput <= displayOutputCount; ++displayOutput)
                        {
                            // Create display name from SDS configuration data.
                            string displayName = displayOutputCount > 1
                                ? $"{sdsItem.Name} - Display Output {displayOutput}"
                                : sdsItem.Name;

                            // Create textBlock for measurement.
                            var textBlock = new TextBlock() { Text = displayName };

                            // Measure text width with textBlock.
                            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                            // Add width for padding and dropdown.
                            m_DeviceDropDownContentWidth = Math.Max(m_DeviceDropDownContentWidth, textBlock.DesiredSize.Width + 50);

                            // Add item to combobox.
                            SdsDisplayOutputOption sdsComboOption = new SdsDisplayOutputOption(sdsItem, displayOutput, displayName);
                            m_DeviceOptions.Add(sdsComboOption);
                        }
                    }), Array.Empty<object>());
                }
            }
            catch
            {
                // Any failure, such as a missing property or an unparsable IP address, shows a
                // message and leaves that device out. Because the exception is caught here, the
                // completion handler still runs and the queue keeps moving.
                MessageBox.Show("An unexpected error occured while reading device information.", "ALTETIX");
            }
        }

        private void RunWorkerCompletedSdsFetch(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (m_LockListAccess)
            {
                // The next queued item is handed to a new worker before the count is decremented.
                // The count therefore never drops to zero while items remain, which would let
                // PopulateSdsList start an overlapping pass.
                if (m_SdsList.Count > 0)
                {
                    var sdsItem = m_SdsList[m_SdsList.Count - 1];
                    m_SdsList.RemoveAt(m_SdsList.Count - 1);
                    CreateAndStartSdsFetchWorker(sdsItem);
                }
            }
            Interlocked.Decrement(ref m_CurrentBackgroundWorker);
        }

        /// <summary>
        ///  Configures a single display output of an SDS with an available view.
        /// </summary>
        /// <param name="view">Milestone view to send.</param>
        /// <param name="sds">SDS Milestone item.</param>
        /// <param name="displayOutput">Display output number (1-3).</param>
        private void SendViewToSDS(ViewAndLayoutItem view, Item sds, int displayOutput)
        {
            // With no reported view or no device, nothing happens and no message is shown.
            if (view == null || sds == null) { return; }

            // Layout has one rectangle per tile, and an SDS view has 16 tile slots. Larger views
            // are rejected before any device call.
            if (view.Layout.Length > 16)
            {
                MessageBox.Show("The SDS cannot display view layouts with more than 16 tiles.", "ALTETIX");
                return;
            }

            // License checks run in this order: expiry, then the copy-view feature, then the
            // activation count.
            if (IonSdsPluginLicenseHandler.IsGracePeriodExpired())
            {
                MessageBox.Show("The ALTETIX license has expired.  Please renew your license to use this feature.", "ALTETIX");
                return;
            }

            if (!IonSdsPluginLicenseHandler.IsFeatureActive(IonSdsPluginFeature.CopyViewToSds))
            {
                MessageBox.Show("This feature is not supported in your license.  Please update your license to use this feature.", "ALTETIX");
                return;
            }

            // BEGIN - SDS activation count validation
            var SdsFolders = Configuration.Instance.GetItemsByKindSorted(IonSdsPluginDefinition.IonSdsPluginKind);
            // Every configured SDS is counted, not just the target. For example, 5 configured with
            // 4 activated blocks every send.
            var SdsList = SdsFolders[0].GetChildrenSorted();
            var maxActivationCount = IonSdsPluginLicenseHandler.GetMaxActivatedCount();

            if (SdsList.Count > maxActivationCount)
            {
                MessageBox.Show(
                    "License activation count exceeded.  Please make sure the number of\n" +
                    "Secure Display Stations does not exceed the activation count of your license.\n\n" +
                    $"   Detected: {SdsList.Count}\n" +
                    $"   Activated: {maxActivationCount}",
                    "ALTETIX"
                );
                return;
            }
            // END - SDS activation count validation

            GetBridgeConfig();

            // Get SDS client configuration.
            var DeviceAddress = sds.Properties["IPAddress"];
            var Protocol = sds.Properties["Protocol"];
            // Same port rule as the firmware fetch: 80 for "HTTP", 443 otherwise.
            ushort DevicePort = Protocol == "HTTP" ? (ushort)80 : (ushort)443;
            var Username = sds.Properties["Username"];
            var Password = sds.Properties["Password"];

            // Set cursor as waiting cursor before sending view to SDS.
            Mouse.OverrideCursor = Cursors.Wait;

            // All device communication is inside this try. The wait cursor is cleared on every
            // exit path: in each early return, in the catch, and after the try.
            try
            {
                // Client used to send API commands to SDS.
                IonApiCallStatus apiCallStatus;
                // A new client is built for each send, using the target device's own address and
                // credentials.
                var client = new IonApiClient()
                {
                    Protocol = Protocol == "HTTP" ? IonApiProtocol.HTTP : IonApiProtocol.HTTPS,
                    DeviceAddress = IPAddress.Parse(DeviceAddress),
                    DevicePort = DevicePort,
                    Username = Username,
                    Password = Password
                };

                // Check API connectivity by making an API call to the SDS.
                apiCallStatus = client.ParamList("*", 0);

                // If the API call succeeds, we can carry out the configuration.
                if (apiCallStatus == IonApiCallStatus.Completed)
                {
                    // The output number doubles as the view id, so output N always shows view N.
                    // Output 2, for example, uses view 2 with datasources 17 to 32.
                    var displayOutputMin = displayOutput;
                    int viewMin, viewMax;

                    // Picks the 16-datasource block for this output. Any number other than 1, 2 or
                    // 3 throws and reaches the generic catch below.
                    switch (displayOutput)
                    {
                        // Display Output 1 (DP1) uses views 1-16 and datasources 1-16
                        case 1: viewMin = 1; viewMax = 16; break;

                        // Display Output 2 (DP2) uses views 17-32 and datasources 17-32
                        case 2: viewMin = 17; viewMax = 32; break;

                        // Display Output 3 (DP3) uses views 33-48 and datasources 33-48
                        case 3: viewMin = 33; viewMax = 48; break;

                        // Throw exception inc ase displayOutput is not set value 1, 2, 3.
                        default: throw new Exception("Unsupported display output number.");
                    }

                    // Clear the target view and all of its target datasources.
                    ClearView(client, displayOutputMin);
                    // Every datasource in the block is reset first. Tiles not set by the new view
                    // stay cleared instead of keeping earlier streams.
                    for (var datasourceId = viewMin; datasourceId <= viewMax; ++datasourceId)
                    {
                        ClearDatasource(client, datasourceId);
                    }

                    // if milestone open bridge is the current mode
                    if (m_CurrentMode == "Milestone Open Network Bridge")
                    {
                        // stop the process if default configuration is not sufficient.
                        if (m_BridgeIPAddress == "")
                        {
                            // Bridge mode needs a configured bridge address; without it the send
                            // stops before SetParams.
                            MessageBox.Show(
                                "The ALTETIX plugin is not fully configured.  Please see\r\n" +
                                "Tools -> Options -> ALTETIX in the Management client.",
                                "ALTETIX");
                            Mouse.OverrideCursor = null;
                            return;
                        }
                        try
                        {
                            // A per-device flag chooses between the global default bridge
                            // credentials and the device's own. A missing property key raises
                            // KeyNotFoundException, which is caught below.
                            var useDefaultBridgeCreds = Convert.ToBoolean(sds.Properties["UseDefaultBridgeCred"]);
                            var bridgeUsername = sds.Properties["BridgeUsername"];
                            var bridgePassword = sds.Properties["BridgePassword"];
                            var streamUsername = useDefaultBridgeCreds ? m_BridgeDefaultUsername : bridgeUsername;
                            var streamPassword = useDefaultBridgeCreds ? m_BridgeDefaultPassword : bridgePassword;

                            // validate ip address
                            if (Uri.CheckHostName(m_BridgeIPAddress) != UriHostNameType.IPv4)
                            {
                                // CheckHostName returns IPv4 only for a dotted-quad literal, so a
                                // host name or IPv6 address is rejected here.
                                MessageBox.Show("The imaging server IP address format is invalid. Please contact your administrator.");
                                Mouse.OverrideCursor = null;
                                return;
                            }

                            // validate port number
                            if (m_BridgePort < 0 || m_BridgePort > 65535)
                            {
                                MessageBox.Show("The imaging server streaming port is invalid. Please contact your administrator.");
                                Mouse.OverrideCursor = null;
                                return;
                            }

                            // Configure the target view and target datasources.
                            ConfigureBridgeView(client, displayOutputMin, view, viewMin, streamUsername, streamPassword);
                        }
                        catch (KeyNotFoundException)
                        {
                            MessageBox.Show("An error occurred while processing the device information about the decoder profile. Please contact your administrator.");
                            Mouse.OverrideCursor = null;
                            return;
                        }
                    }
                    // or if imaging server is the current mode
                    else if (m_CurrentMode == "Imaging Server")
                    {
                        try
                        {
                            // Imaging-server mode has its own pair of default credentials, chosen
                            // by a separate per-device flag.
                            var useDefaultImagingCreds = Convert.ToBoolean(sds.Properties["UseDefaultImagingServerCred"]);
                            var imagingUsername = sds.Properties["ImagingUsername"];
                            var imagingPassword = sds.Properties["ImagingPassword"];
                            var streamUsername = useDefaultImagingCreds ? m_ImagingServerDefaultUsername : imagingUsername;
                            var streamPassword = useDefaultImagingCreds ? m_ImagingServerDefaultPassword : imagingPassword;
                            // Uses the firmware version from the earlier "*" parameter list call
                            // on this client.
                            var firmwareVersion = client["system.firmwareversion"];
                            // Both flags are stored in fields just before
                            // ConfigureImagingServerView, which reads them for this device only.
                            m_SendStreamIdInUri = VersionAllowStreamIdInURI(firmwareVersion);
                            m_UseDnsForAddress = VersionAllowDnsForAddress(firmwareVersion);

                            // Configure the target view and target datasources.
                            ConfigureImagingServerView(client, displayOutputMin, view, viewMin, streamUsername, streamPassword);
                        }
                        catch (KeyNotFoundException)
                        {
                            MessageBox.Show("An error occurred while processing the device information about the decoder profile. Please contact your administrator.");
                            Mouse.OverrideCursor = null;
                            return;
                        }
                    }

                    // Apply the changes.
                    apiCallStatus = client.SetParams("*", 0);

                    // Persists the parameters just applied on the device.
                    client.SaveParams(0);
                }

                // Unset waiting cursor once finished.
                if (apiCallStatus != IonApiCallStatus.Completed)
                {
                    // Reached when the connectivity call or the final SetParams did not report
                    // Completed.
                    Mouse.OverrideCursor = null;
                    MessageBox.Show($"{sds.Name} is unreachable.", "ALTETIX");
                }
            }
            catch (Exception e)
            {
                // The generic message is followed by a second box with the full exception text.
                Mouse.OverrideCursor = null;
                MessageBox.Show("An unexpected error occured while sending the view to the SDS.", "ALTETIX");
                MessageBox.Show($"{e}");
            }

            // Unset waiting cursor once finished.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Reads bridge address, port, default credentials for both modes, and the current mode
        /// into fields. Fields read before a failure keep their new values; the rest keep earlier
        /// ones.
        /// </summary>
        private bool GetBridgeConfig()
        {
            bool isGetBridgeconfigSuccess = false;
            try
            {
                XmlNode optionNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeIPAddressPropertyId, false);
                m_BridgeIPAddress = IonSdsPluginHelper.GetInnerText(optionNode, "");

                optionNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeRtspPortPropertyId, false);
                // On failure, TryParse leaves 0 in the field, so the explicit reset restores 554.
                if (!int.TryParse(IonSdsPluginHelper.GetInnerText(optionNode, "554"), out m_BridgePort)) m_BridgePort = 554;

                optionNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeDefaultUsernamePropertyId, false);
                m_BridgeDefaultUsername = IonSdsPluginHelper.GetInnerText(optionNode, "");

                optionNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginBridgeDefaultPasswordPropertyId, false);
                m_BridgeDefaultPassword = IonSdsPluginHelper.GetInnerText(optionNode, "");

                optionNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginImagingServerDefaultUsernamePropertyId, false);
                m_ImagingServerDefaultUsername = IonSdsPluginHelper.GetInnerText(optionNode, "");

                optionNode = Configuration.Instance.GetOptionsConfiguration(IonSdsPluginDefinition.IonSdsPluginImagingServerDefaultPasswordPropertyId, false);
                m_ImagingServerDefaultPassword = IonSdsPluginHelper.GetInnerText(optionNode, "");

                m_CurrentMode = IonSdsPluginHelper.GetCurrentMode();
                isGetBridgeconfigSuccess = true;
            }
            catch
            {
                MessageBox.Show("An unexpected error occured while getting the SDS configuration.", "ALTETIX");
                isGetBridgeconfigSuccess = false;
            }
            // True only if every read succeeded.
            return isGetBridgeconfigSuccess;
        }

        /// <summary>
        ///  Clears a view on the SDS.
        /// </summary>
        /// <param name="client">API client that can communicate with the SDS</param>
        /// <param name="viewId">Identifier of the view to clear (1-48)</param>
        private void ClearView(IonApiClient client, int viewId)
        {
            // Resets the view to an empty name, a 2x2 layout, and datasource "-1" on all 16 tiles,
            // so no tile points at a datasource.
            client[$"view_{viewId}.name"] = "";
            client[$"view_{viewId}.tilelayout"] = "2x2";

            for (var tileId = 1; tileId <= 16; ++tileId)
            {
                client[$"view_{viewId}.tile_{tileId}.datasource"] = "-1";
            }
        }

        /// <summary>
        ///  Auto configures an SDS view with the device in the view.
        /// </summary>

        private void ConfigureBridgeView(IonApiClient client, int viewId, ViewAndLayoutItem view, int minDatasourceId, string streamUsername, string streamPassword)
        {
            // Writes the bridge-mode view. Each tile with a camera becomes an RTSP datasource in
            // this output's block.
            EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, "Configuring a new Bridge View");

            // Associate view with display output.
            client[$"displayoutput_{viewId}.selectedview"] = viewId.ToString();

            // Configure view.
            client[$"view_{viewId}.name"] = view.Name.Substring(0, Math.Min(view.Name.Length, 32));

            // Builds "milestone:" followed by comma-separated "Left Top Right Bottom" groups, one
            // per tile rectangle. Two tiles give "milestone:0 0 1 2,1 0 2 2".
            StringBuilder customTileLayout = new StringBuilder();
            customTileLayout.Append("milestone:");
            // Prevents a comma before the first rectangle.
            bool first = true;
            foreach (var r in view.Layout)
            {
                if (first)
                {
                    customTileLayout.Append($"{r.Left} {r.Top} {r.Right} {r.Bottom}");
                }
                else
                {
                    customTileLayout.Append($",{r.Left} {r.Top} {r.Right} {r.Bottom}");
                }
                first = false;
            }
            client[$"view_{viewId}.tilelayout"] = "custom";
            client[$"view_{viewId}.customtilelayout"] = customTileLayout.ToString();
            // Children are matched to layout rectangles by index. i and datasourceId both advance
            // for every slot, empty ones included, so tile N always uses datasource
            // minDatasourceId + N - 1; for output 2, tile 3 uses datasource 19.
            var viewItems = view.GetChildren();
            var i = 1;
            var datasourceId = minDatasourceId;
            for (var viewItem = 0; viewItem < view.Layout.Length; viewItem++)
            {
                // Tiles named "Empty ViewItem" are skipped and keep the "-1" datasource set by
                // ClearView.
                Item camera = viewItems[viewItem];
                // If the view is full of datasources.
                if (camera.Name != "Empty ViewItem")
                {
                    // Configure view using datasource.
                    client[$"view_{viewId}.tile_{i}.datasource"] = $"{datasourceId}";

                    // Configure datasource.
                    client[$"datasource_{datasourceId}.name"] = camera.Name.Substring(0, Math.Min(camera.Name.Length, 32));
                    client[$"datasource_{datasourceId}.enabled"] = "True";
                    client[$"datasource_{datasourceId}.datatype"] = "videoonvif";
                    client[$"datasource_{datasourceId}.rtspstreammode"] = "unicast";
                    client[$"datasource_{datasourceId}.username"] = streamUsername;
                    client[$"datasource_{datasourceId}.password"] = streamPassword;
                    client[$"datasource_{datasourceId}.decodingpriority"] = "1";
                    client[$"datasource_{datasourceId}.sourceuri"] = $@"rtsp://{m_BridgeIPAddress}:{m_BridgePort}/live/{camera.Properties["CameraId"]}";
                }
                i++;
                datasourceId++;
            }
        }

        /// <summary>
        ///  Auto configures an SDS view with the Imaging Server cameras in the view.
        /// </summary>
        private void ConfigureImagingServerView(IonApiClient client, int viewId, ViewAndLayoutItem view, int minDatasourceId, string streamUsername, string streamPassword)
        {
            // Builds the same custom layout as the bridge path. It differs per tile: each camera
            // becomes a videomilestone datasource pointing at its recording server.
            EnvironmentManager.Instance.Log(false, IonSdsPluginDefinition.IonSdsPluginName, "Configuring a new Imaging Server View");

            // Associate view with display output.
            client[$"displayoutput_{viewId}.selectedview"] = viewId.ToString();

            // Configure view.
            client[$"view_{viewId}.name"] = view.Name.Substring(0, Math.Min(view.Name.Length, 32));

            StringBuilder customTileLayout = new StringBuilder();
            customTileLayout.Append("milestone:");
            bool first = true;
            foreach (var r in view.Layout)
            {
                if (first)
                {
                    customTileLayout.Append($"{r.Left} {r.Top} {r.Right} {r.Bottom}");
                }
                else
                {
                    customTileLayout.Append($",{r.Left} {r.Top} {r.Right} {r.Bottom}");
                }
                first = false;
            }
            client[$"view_{viewId}.tilelayout"] = "custom";
            client[$"view_{viewId}.customtilelayout"] = customTileLayout.ToString();
            var viewItems = view.GetChildren();
            var i = 1;
            var datasourceId = minDatasourceId;

            // Names of non-camera items, cameras not found in configuration, and cameras without
            // an IPv4 address. All three are shown together in one message after the loop.
            var errorMessages = new string[] { "", "", "" };

            for (var viewItem = 0; viewItem < view.Layout.Length; viewItem++)
            {

                Item camera = viewItems[viewItem];
                // If the view is full of datasources.
                if (camera.Name != "Empty ViewItem")
                {
                    try
                    {
                        string cameraId;
                        // Items without a CameraId are recorded and skipped. The counters still
                        // advance, so later tiles keep their positions.
                        if (!camera.Properties.TryGetValue("CameraId", out cameraId))
                        {
                            // The first name adds the heading; later names go on new tab-indented
                            // lines.
                            errorMessages[0] += (errorMessages[0] == "") ? "The following item(s) is not a camera : \n\t" + camera.Name : "\n\t" + camera.Name;
                            i++;
                            datasourceId++;
                            continue;
                        }

                        // Looks the camera up by id as a Camera item. null means it is not in the
                        // current configuration.
                        Item cameraItem = Configuration.Instance.GetItem(new Guid(cameraId), Kind.Camera);
                        if (cameraItem == null)
                        {
                            errorMessages[1] += (errorMessages[1] == "") ? "The following camera(s) could not be found : \n\t" + camera.Name : "\n\t" + camera.Name;
                            i++;
                            datasourceId++;
                            continue;
                        }

                        // cameraHost is chosen from the IPv4 addresses of the server named in the
                        // view item's FQID. If there are none, it stays empty.
                        var clientAddress = GetIPv4Addresses(Dns.GetHostAddresses(camera.FQID.ServerId.ServerHostname));
                        var cameraHost = "";
                        if (clientAddress.Length == 1)
                        {
                            cameraHost = clientAddress[0].ToString();
                        }
                        else if (clientAddress.Length > 1)
                        {
                            // Connecting a UDP socket sends nothing; it only makes the OS choose a
                            // route, which reveals the local address used to reach the SDS. That
                            // address is preferred if the server has it; otherwise the server's
                            // first address is used.
                            using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                            {
                                sock.Connect(client.DeviceAddress, 1);
                                var localAddress = ((IPEndPoint)sock.LocalEndPoint).Address;
                                if (clientAddress.Contains(localAddress))
                                {
                                    cameraHost = localAddress.ToString();
                                }
                                else
                                {
                                    cameraHost = clientAddress[0].ToString();
                                }
                            }
                        }

                        // by default, stream to the camera's server port
                        int cameraStreamPort = cameraItem.FQID.ServerId.Serverport;
                        // The stream address starts as the camera's server host name.
                        string cameraStreamAddress = cameraItem.FQID.ServerId.ServerHostname.ToString() ?? "";
                        // Without DNS support, the name is replaced by its first IPv4 address, or
                        // "" if it has none.
                        if (!m_UseDnsForAddress) cameraStreamAddress = GetIPv4Addresses(Dns.GetHostAddresses(cameraStreamAddress))?.FirstOrDefault()?.ToString() ?? "";

                        // by default, imaging server port
                        string cameraHttpPort = "443";

                        // Protocle depending on Management Server protocol
                        var scheme = cameraItem.FQID.ServerId.ServerScheme.Equals("http") ? "milestone" : "milestones";

                        // A missing host or stream address records the camera in the third list
                        // and skips the tile.
                        if (String.IsNullOrEmpty(cameraHost) || String.IsNullOrEmpty(cameraStreamAddress))
                        {
                            errorMessages[2] += (errorMessages[2] == "") ? "No IPv4 address was found for the following camera(s) : \n\t" + camera.Name : "\n\t" + camera.Name;
                            i++;
                            datasourceId++;
                            continue;
                        }

                        // Configure view using datasource.
                        client[$"view_{viewId}.tile_{i}.datasource"] = $"{datasourceId}";

                        // Configure datasource.
                        client[$"datasource_{datasourceId}.name"] = camera.Name.Substring(0, Math.Min(camera.Name.Length, 32));
                        client[$"datasource_{datasourceId}.enabled"] = "True";
                        client[$"datasource_{datasourceId}.datatype"] = "videomilestone";
                        client[$"datasource_{datasourceId}.host"] = cameraHost;
                        client[$"datasource_{datasourceId}.streamaddress"] = cameraStreamAddress;
                        client[$"datasource_{datasourceId}.streamport"] = cameraStreamPort.ToString();
                        client[$"datasource_{datasourceId}.httpport"] = cameraHttpPort;
                        client[$"datasource_{datasourceId}.username"] = streamUsername;
                        client[$"datasource_{datasourceId}.password"] = streamPassword;
                        client[$"datasource_{datasourceId}.decodingpriority"] = "1";
                        if (m_SendStreamIdInUri && camera.Properties.TryGetValue("livestreamid", out string streamId))
                        {
                            client[$"datasource_{datasourceId}.sourceuri"] = $"{scheme}://{cameraStreamAddress}:{cameraStreamPort}/{cameraId}/{streamId}";
                        }
                        else
                        {
                            client[$"datasource_{datasourceId}.sourceuri"] = $"{scheme}://{cameraStreamAddress}:{cameraStreamPort}/{cameraId}";
                        }
                    }
                    catch
                    {
                        // Any other failure for this tile shows a message at once. The loop
                        // continues, and the counters below still advance.
                        MessageBox.Show("An unexpected error occured while sending the device configuration.", "ALTETIX");
                    }
                }

                i++;
                datasourceId++;
            }

            // The combined message lists only non-empty groups, always in the same order.
            if (errorMessages.Any(errorMessage => !String.IsNullOrEmpty(errorMessage)))
            {
                MessageBox.Show(
                    "" +
                    ((!String.IsNullOrEmpty(errorMessages[0])) ? errorMessages[0] + "\n" : "") +
                    ((!String.IsNullOrEmpty(errorMessages[1])) ? errorMessages[1] + "\n" : "") +
                    ((!String.IsNullOrEmpty(errorMessages[2])) ? errorMessages[2] + "\n" : ""),
                    "ALTETIX"
                );
            }
        }

        /// <summary>
        /// Keeps only InterNetwork (IPv4) addresses. null or empty input gives an empty array, so
        /// callers can check Length.
        /// </summary>
        private IPAddress[] GetIPv4Addresses(IPAddress[] addressesArray) => (addressesArray == null || addressesArray.Length == 0) ? new IPAddress[0] : addressesArray.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();

        private bool VersionAllowStreamIdInURI(string version)
        {
            if (string.IsNullOrEmpty(version))  return false;

            Version current = new Version(version);

            if (current.CompareTo(new Version("0.1.2.3")) == 0) //Allow streamID for developper version
            {
                return true;
            }
            if (current.CompareTo(new Version("6.8.4.1")) >= 0) //Unsupported version is 6.8.3.12
            {
                return true;
            }

            return false;
        }

        private bool VersionAllowDnsForAddress(string version)
        {
            if (string.IsNullOrEmpty(version))  return false;

            Version current = new Version(version);

            if (current.CompareTo(new Version("0.1.2.3")) == 0) //Allow DNS for developper version
            {
                return true;
            }
            else if (current.CompareTo(new Version("15.5.19.6")) >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///  Clears a datasource on the SDS.
        /// </summary>
        /// <param name="client">API client that can communicate with the SDS</param>
        /// <param name="datasourceId">Identifier of the datasource to clear (1-48)</param>
        private void ClearDatasource(IonApiClient client, int datasourceId)
        {
            // Disables the datasource and resets its type, stream mode, credentials, URI,
            // priority, PTZ, HTTP port and tokens to fixed values. ConfigureBridgeView then
            // overwrites only the ones it uses.
            client[$"datasource_{datasourceId}.name"] = "";
            client[$"datasource_{datasourceId}.enabled"] = "False";
            client[$"datasource_{datasourceId}.datatype"] = "videoonvif";
            client[$"datasource_{datasourceId}.rtspstreammode"] = "unicast";
            client[$"datasource_{datasourceId}.username"] = "";
            client[$"datasource_{datasourceId}.password"] = "";
            client[$"datasource_{datasourceId}.sourceuri"] = "";
            client[$"datasource_{datasourceId}.decodingpriority"] = "3";
            client[$"datasource_{datasourceId}.ptzenabled"] = "False";
            client[$"datasource_{datasourceId}.httpport"] = "80";
            client[$"datasource_{datasourceId}.profiletoken"] = "";
            client[$"datasource_{datasourceId}.ptztoken"] = "";
        }

        /// <summary>
        /// Immutable option shown in the selector. DisplayName is public so the sort and the search
        /// filter can read it; Sds and DisplayOutput are used only when sending.
        /// </summary>
        public sealed class SdsDisplayOutputOption
        {
            internal SdsDisplayOutputOption(Item sds, int displayOutput, string displayName)
            {
                Sds = sds;
                DisplayOutput = displayOutput;
                DisplayName = displayName;
            }

            internal Item Sds { get; }
            internal int DisplayOutput { get; }
            public string DisplayName { get; }
        }
    }
}
