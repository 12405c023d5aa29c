/*
 * A WPF panel for editing the client instance settings object that is its DataContext, one client
 * at a time. While the panel is loaded it follows the list of discovered PCs. It builds the
 * monitor choices from the selected PC, or from the local screens when no PC is selected. It
 * translates between a combo position and a stored output mode through the shared OutputOption
 * list. Edits set static flags on SettingsDialog, and "apply to all" or master-node actions are
 * raised as events for the owner to carry out on the other clients.
 */
using Launcher.Connection;
using Launcher.Dialogs;
using Launcher.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WpfThemes.Dialogs;

namespace Launcher.Components.Settings
{
    using Window = System.Windows.Window;
    using Button = System.Windows.Controls.Button;
    using TextBox = System.Windows.Controls.TextBox;
    using MessageBox = WpfThemes.Dialogs.MessageBox;
    using ColorPicker;
    using System.Windows.Input;
    using Microsoft.Win32;

    public partial class ClientSettings : UserControl
    {
        /// <summary>
        /// Defaults to an empty array, so the monitor combo shows no entries until
        /// UpdateScreenEntries runs.
        /// </summary>
        public static readonly DependencyProperty MonitorEntriesProperty = DependencyProperty.Register("MonitorEntries", typeof(ComboBoxItem[]), typeof(ClientSettings), new PropertyMetadata(new ComboBoxItem[0]));
        public static readonly DependencyProperty ConnectedPCsProperty = DependencyProperty.Register("ConnectedPCs", typeof(ObservableCollection<ConnectedPC>), typeof(ClientSettings), new PropertyMetadata());
        public static readonly DependencyProperty AvailableOutputModesProperty = DependencyProperty.Register("AvailableOutputModes", typeof(List<OutputOption>), typeof(ClientSettings), new PropertyMetadata());
        public static readonly DependencyProperty SelectedPCProperty = DependencyProperty.Register("SelectedPC", typeof(ConnectedPC), typeof(ClientSettings), new PropertyMetadata());
        public static readonly DependencyProperty DisplayIndexProperty = DependencyProperty.Register("DisplayIndex", typeof(int), typeof(ClientSettings), new PropertyMetadata());

        /// <summary>
        /// Built once per process and shared by every panel; each AvailableOutputModes is this same
        /// list, so the IsAvailable flags set below apply everywhere.
        /// </summary>
        private static readonly List<OutputOption> outputOptions;

        /// <summary>
        /// Evaluated on every read, so each binding that reads it calls AvatarData.GetAvatars
        /// again.
        /// </summary>
        public List<AvatarOption> AvailableAvatars => AvatarData.GetAvatars();

        /// <summary>
        /// Static, so one show/hide state is shared by all panels; ToggleTestMode picks its command
        /// from it before flipping it.
        /// </summary>
        public static bool IsTestScreenShown { get; private set; } = false;


        /// <summary>
        /// Licence availability is read only here, once for the whole process, before the first
        /// panel is built.
        /// </summary>
        static ClientSettings()
        {
            outputOptions = OutputOption.CreateAvailableOptions();

            foreach(OutputOption output in outputOptions)
            {
                output.IsAvailable = App.IsLicenseAvailable(output.Attribute);
            }
        }

        public ComboBoxItem[] MonitorEntries
        {
            get { return (ComboBoxItem[])GetValue(MonitorEntriesProperty); }
            set { SetValue(MonitorEntriesProperty, value); }
        }

        public ObservableCollection<ConnectedPC> ConnectedPCs
        {
            get { return (ObservableCollection<ConnectedPC>)GetValue(ConnectedPCsProperty); }
            set { SetValue(ConnectedPCsProperty, value); }
        }

        public List<OutputOption> AvailableOutputModes
        {
            get { return (List<OutputOption>)GetValue(AvailableOutputModesProperty); }
            set { SetValue(AvailableOutputModesProperty, value); }
        }

        public ConnectedPC SelectedPC
        {
            get { return (ConnectedPC)GetValue(SelectedPCProperty); }
            set { SetValue(SelectedPCProperty, value); }
        }

        public int DisplayIndex
        {
            get { return (int)GetValue(DisplayIndexProperty); }
            set { SetValue(DisplayIndexProperty, value); }
        }

        public event EventHandler<OutputModeChangedEventArgs> OutputModeChanged;
        public event EventHandler<MasterNodeChangedEventArgs> MasterNodeChanged;
        public event EventHandler<UncheckedMasterNodeEventArgs> UncheckedMasterNode;
        public event EventHandler<MasterOutputModeChangedEventArgs> MasterOutputModeChanged;
        public event EventHandler<ClearColorApplyToAllCalledArgs> ClearColorApplyToAllCalled;
        public event EventHandler<SoftSyncChangedEventArgs> SoftSyncCalled;
        public event EventHandler<FrameLockChangedEventArgs> FrameLockChanged;

        /// <summary>
        /// The values offered as anti-aliasing choices.
        /// </summary>
        public int[] AAValues { get; set; } = { 1, 2, 4, 8, 16 };

        public string[] PixelDensities { get; set; } = { "50%", "75%", "100% (default)", "125%", "150%", "175%", "200%" };
        public string[] OpenXRControllerRenderModels { get; set; } = { "Mixed Reality", "None", "Quest2", "Quest3" };

        /// <summary>
        /// Stays true until OnDCChanged handles the first non-null DataContext.
        /// </summary>
        bool isFirstOpen = true;
        public ClientSettings()
        {
            Utils.Log($"Initializing {GetType().Name}...");
            InitializeComponent();
            Utils.Log($"{GetType().Name} initialized!");

            AvailableOutputModes = outputOptions;
            // A snapshot taken at construction; UpdateIps later replaces the whole collection
            // rather than editing it.
            ConnectedPCs = new ObservableCollection<ConnectedPC>(IPDiscovery.Singleton.ConnectedPCs);
            // Only a shown panel follows discovery, so a discarded one is not kept alive by it.
            Loaded += (sender, e) => IPDiscovery.Singleton.ConnectedPCsUpdated += UpdateIps;
            Unloaded += (sender, e) => IPDiscovery.Singleton.ConnectedPCsUpdated -= UpdateIps;
        }

        /// <summary>
        /// The dynamic DataContext resolves Avatar at run time, so any settings type exposing
        /// Avatar works; one without it throws a RuntimeBinderException. Cancelling the dialog
        /// leaves Avatar unchanged.
        /// </summary>
        private void OpenAvatarPicker(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            dynamic settings = DataContext;
            AvatarPickerWindow dlg = new AvatarPickerWindow(settings.Avatar);
            if (dlg.ShowDialog() == true)
            {
                settings.Avatar = dlg.SelectedIndex;
            }
        }

        /// <summary>
        /// The discovery event may arrive off the UI thread, so the new collection is assigned
        /// through the Dispatcher, where dependency properties must be set.
        /// </summary>
        private void UpdateIps(object sender, IpListUpdatedEventArgs e)
        {
            this.Dispatcher.Invoke(() => ConnectedPCs = new ObservableCollection<ConnectedPC>(e.NewPCs));
        }

        private void UpdateScreenEntries()
        {
            // The count comes from the selected PC's monitors, or from the local machine's screens
            // when SelectedPC is null; for example, a PC with 3 monitors gives 3 entries.
            var items = new ComboBoxItem[SelectedPC?.Monitors.Count ?? System.Windows.Forms.Screen.AllScreens.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // The label is 1-based, while the item's position in the combo is the 0-based
                // screen index that UpdateResolution reads.
                var item = new ComboBoxItem { Content = i + 1 };
                items[i] = item;
            }
            MonitorEntries = items;
        }

        private void ShowMonitorId(object sender, RoutedEventArgs e)
        {
            // Finds the PC that the shown settings point at and asks it to identify its monitors;
            // the cast throws if the DataContext is another type.
            TcpConnection.IdentifyMonitors(ConnectedPC.GetPCFromClient((ClientInstanceSettings)DataContext));
        }

        private void OnFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets typing replace the whole value.
            TextBox textBox = (TextBox)sender;
            textBox.SelectAll();
        }

        private void UpdateResolution(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared; the overload below ignores that.
            int screenIndex = ((ComboBox)sender).SelectedIndex;
            UpdateResolution(screenIndex);
        }

        /// <summary>
        /// Each guard returns quietly, so a missing DataContext or a non-avatar item changes
        /// nothing and marks nothing as changed.
        /// </summary>
        private void AvatarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is not ClientInstanceSettings settings)
                return;

            if (sender is not ComboBox cb)
                return;

            if (cb.SelectedItem is not AvatarOption opt)
                return;

            settings.CollaboHand = (int)opt.CollaboHand;
            SettingsChanged();
        }

        /// <summary>
        /// Clears Resolution when the PC is unknown or the index is past its monitors. For example,
        /// index 2 on a PC with 2 monitors gives "", and index 1 copies the second monitor's width
        /// and height.
        /// </summary>
        private void UpdateResolution(int screenIndex)
        {
            if (screenIndex < 0)
            {
                return;
            }

            ClientInstanceSettings clientSettings = (ClientInstanceSettings)DataContext;

            if (clientSettings == null)
                return;

            ConnectedPC connectedPC = ConnectedPC.GetPCFromClient(clientSettings);
            if (connectedPC == null || connectedPC.Monitors.Count <= screenIndex)
            {
                clientSettings.Resolution = "";
                return;
            }

            MonitorInfo monitor = connectedPC.Monitors[screenIndex];
            clientSettings.UpdateResolution(monitor.Width, monitor.Height);
        }

        /// <summary>
        /// The handler moves from the old settings to the new, so a client no longer shown cannot
        /// raise MasterOutputModeChanged through this panel.
        /// </summary>
        private void OnDCChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ClientInstanceSettings oldSettings)
                oldSettings.OutputModeChanging -= SelectNewMaster;
            if (e.NewValue != null)
            {
                ClientInstanceSettings settings = (ClientInstanceSettings)e.NewValue;
                // The DataContext shown holds this handler, so a change of output mode on it is
                // forwarded as MasterOutputModeChanged.
                settings.OutputModeChanging += SelectNewMaster;
                // Only the first DataContext assigned picks the PC and builds the monitor list
                // here; later ones do so when the PC list's selection changes.
                if (isFirstOpen)
                {
                    SetSelectedPC(settings.IpAddress);
                    UpdateScreenEntries();
                    isFirstOpen = !isFirstOpen;
                }

                // Maps the stored OutputMode, which is an OutputOption.Index, to its combo
                // position; a mode not in the list selects position 0.
                var outputOption = AvailableOutputModes.Where(om => om.Index == settings.OutputMode).FirstOrDefault();
                if (outputOption != null)
                {
                    DisplayIndex = outputOption.DisplayOrderIndex;
                }
                else
                {
                    DisplayIndex = 0;
                }
            }
        }

        /// <summary>
        /// Turns a combo selection into a stored mode through two steps. If the third entry is
        /// picked, DisplayIndex becomes 2, and the option whose DisplayOrderIndex is 2 supplies its
        /// Index as OutputMode.
        /// </summary>
        private void UpdateDisplayIndex(object sender, SelectionChangedEventArgs e)
        {
            ClientInstanceSettings settings = (ClientInstanceSettings)DataContext;
            if (settings == null || e.AddedItems.Count < 1)
            {
                return;
            }
            DisplayIndex = ((ComboBox)sender).Items.IndexOf(e.AddedItems[0]);

            // The old mode is kept so the settings are marked changed only when the mode really
            // differs; resetting the shifts on its own does not mark them.
            int previousMode = settings.OutputMode;
            settings.OutputMode = AvailableOutputModes.Where(om => om.DisplayOrderIndex == DisplayIndex).FirstOrDefault().Index;

            // In the two HMD output modes the horizontal and vertical shift are reset to 0.
            if(settings.OutputMode == (int)Output_Type.HMD_STEAMVR || settings.OutputMode == (int)Output_Type.HMD_OPENXR)
            {
                settings.HorizontalShift = 0;
                settings.VerticalShift = 0;
            }

            if(previousMode != settings.OutputMode)
            {
                SettingsChanged();
            }
        }

        /// <summary>
        /// "Auto" or null clears the selection; any other string must parse as an IP address, or
        /// IPAddress.Parse throws FormatException.
        /// </summary>
        private void SetSelectedPC(string ip)
        {
            if (ip != null && !ip.Equals("Auto"))
            {
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(ip), Ports.TcpPort);
                // Of the discovered PCs matching this IP on the TCP port, Offline ones sort last.
                SelectedPC = IPDiscovery.Singleton.ConnectedPCs.Where(pc => object.Equals(pc.ConnectionIP, endpoint)).OrderBy(pc => pc.Status == ConnectionStatus.Offline ? 1 : -1).FirstOrDefault();
            }
            else
            {
                SelectedPC = null;
            }
        }

        private void SyncOutputModes(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count < 1)
            {
                return;
            }
            // NewMode is the option's OutputOption.Index, as the "Apply to all" button handler below
            // sends it, not its position in the combo.
            OutputModeChanged?.Invoke(this, new OutputModeChangedEventArgs { NewMode = ((OutputOption)e.AddedItems[0]).Index });
        }

        private void UpdateMasterNode(object sender, RoutedEventArgs e)
        {
            // With no settings shown yet there is no master index to report.
            if (DataContext == null)
                return;

            MasterNodeChanged?.Invoke(this, new MasterNodeChangedEventArgs { NewMasterIndex = ((ClientInstanceSettings)DataContext).Index });
        }

        /// <summary>
        /// Passes the whole settings object, not its index, so the handler can tell which client
        /// gave up the master role.
        /// </summary>
        private void RemovedMaster(object sender, RoutedEventArgs e)
        {
            if(DataContext == null)
                return;

            UncheckedMasterNode?.Invoke(this, new UncheckedMasterNodeEventArgs { UncheckedMaster = (ClientInstanceSettings)DataContext });
        }

        /// <summary>
        /// With the custom background off, a null colour is sent together with false, so the
        /// receivers turn the custom colour off rather than copy one.
        /// </summary>
        private void SyncClearColor(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ClientInstanceSettings s)
                return;

            ClearColorApplyToAllCalled?.Invoke(this, new(s.UseCustomBackgroundColor ? s.ClearColor : null, s.UseCustomBackgroundColor));
        }

        /// <summary>
        /// An unchecked or indeterminate box both count as false.
        /// </summary>
        private void SoftSyncHandle(object sender, RoutedEventArgs e)
        {
            SoftSyncCalled?.Invoke(this, new SoftSyncChangedEventArgs
            {
                SoftSync = ((CheckBox)sender).IsChecked.GetValueOrDefault()
            });
        }

        /// <summary>
        /// As with soft sync, an indeterminate box reads as false.
        /// </summary>
        private void FrameLockChangeHandler(object sender, RoutedEventArgs e)
        {
            FrameLockChanged?.Invoke(this, new FrameLockChangedEventArgs
            {
                FrameLock = ((CheckBox)sender).IsChecked.GetValueOrDefault(),
            });
        }

        private void SettingsChanged(object sender, SelectionChangedEventArgs e)
        {
            SettingsChanged();
        }

        private void SettingsChanged(object sender, TextChangedEventArgs e)
        {
            SettingsChanged();
        }

        private void SettingsChanged(object sender, RoutedEventArgs e)
        {
            SettingsChanged();
        }

        private void SettingsChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SettingsChanged();
        }

        /// <summary>
        /// Every SettingsChanged overload funnels here; they exist only to match each event
        /// signature used by the markup, and all set the same two static flags.
        /// </summary>
        private void SettingsChanged()
        {
            SettingsDialog.SettingsChanged = true;
            SettingsDialog.ClientSettingsChanged = true;
        }

        private void SettingsChanged(object sender, DataTransferEventArgs e)
        {
            SettingsChanged();
        }

        /// <summary>
        /// Reads the settings from the button's own DataContext rather than the panel's and sends
        /// their stored OutputMode index to the owner.
        /// </summary>
        private void SyncOutputModes(object sender, RoutedEventArgs e)
        {

            ClientInstanceSettings settings = (ClientInstanceSettings)((FrameworkElement)sender).DataContext;
            OutputModeChanged?.Invoke(this, new OutputModeChangedEventArgs { NewMode = settings.OutputMode });
        }

        /// <summary>
        /// The show or hide command is chosen from the local flag and the flag is then flipped;
        /// nothing here confirms that the clients received it.
        /// </summary>
        private void ToggleTestMode(object sender, RoutedEventArgs e)
        {

            if (IsTestScreenShown)
                ConnectionUtils.BroadcastCommand("talsalioTestWindowHide");
            else
                ConnectionUtils.BroadcastCommand("talsalioTestWindowShow");

            IsTestScreenShown = !IsTestScreenShown;
        }

        /// <summary>
        /// Copies the view settings into a temporary ini file, runs the external client on that
        /// file, and when the process exits copies the file's view settings back into the shown
        /// settings. Anything the tool saves is therefore applied only after it closes.
        /// </summary>
        private void OpenAdvancedSettingsWindow(object sender, RoutedEventArgs e)
        {
            ClientInstanceSettings settings = (ClientInstanceSettings)DataContext;
            string tempConfigPath = Utils.GetTempIniPath();
            var tempConfig = new ClientInstanceSettings(tempConfigPath);

            tempConfig.CopyViewSettings(settings);
            tempConfig.Save();

            // The executable path is relative, so it depends on the directory the launcher runs
            // from; a missing file surfaces as the Win32Exception caught below.
            var startInfo = new ProcessStartInfo
            {
                FileName = "..\\Client\\moreViz.exe",
                Arguments = $"-i \"{tempConfigPath}\" -s",
            };

            try
            {
                var p = Process.Start(startInfo);
                p.EnableRaisingEvents = true;
                p.Exited += (s, ev) =>
                {
                    var cfg = new ClientInstanceSettings(tempConfigPath);
                    settings.CopyViewSettings(cfg);
                    p.Dispose();
                };
            }
            catch (Win32Exception)
            {
                MessageBox.Show("Could not open the settings dialog due to moreViz.exe not being where it should be", "Failed to open settings", System.Windows.Forms.MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Called as the shown settings' OutputModeChanging handler, with those settings as sender.
        /// A panel that has no DataContext yet adopts the sender, so the event always carries the
        /// settings, their index and the old and new mode.
        /// </summary>
        private void SelectNewMaster(object sender, PropertyChangingEventArgs<int> e)
        {
            if (DataContext == null)
                DataContext = sender;

            ClientInstanceSettings settings = (ClientInstanceSettings)DataContext;

            MasterOutputModeChanged?.Invoke(sender, new MasterOutputModeChangedEventArgs { 
                NewMode = e.NewValue, 
                OldMode = e.OldValue, 
                Index = settings.Index,
                Settings = settings,
            });
        }

        /// <summary>
        /// Selecting something that is not a ConnectedPC sets SelectedPC to null, so the monitor
        /// list falls back to the local screens.
        /// </summary>
        private void UpdateScreens(object sender, SelectionChangedEventArgs e)
        {
            SelectedPC = ((ComboBox)sender).SelectedItem as ConnectedPC;
            UpdateScreenEntries();
        }

        /// <summary>
        /// Clearing keyboard focus makes the focused text box lose focus, which commits bindings
        /// that update on LostFocus. Marking the key handled stops Enter from being processed
        /// further.
        /// </summary>
        private void CommitOnEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Keyboard.ClearFocus();
                e.Handled = true;
            }
        }
    }
}
