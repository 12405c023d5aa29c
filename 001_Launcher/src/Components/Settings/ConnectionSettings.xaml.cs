/*
 * Settings page for how the launcher reaches its clients: connection type, six IP/port slots, the
 * network adapter used for discovery, and cluster mode. The constructor copies the current values
 * from CustomLauncherSettings.Singleton into the dependency properties the view binds to. Save
 * writes them back and sends the chosen adapter's IPv4 address through IPDiscovery. Discovery
 * broadcasts a ping and reads UDP replies on a background task, either filling free slots on the
 * UI thread or counting distinct responders. Switching cluster mode raises events for the host and
 * updates LocalOnly; switching it on also offers to register and start a service process.
 */
using Launcher.Connection;
using Launcher.Dialogs;
using Launcher.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;
using System.Windows;
using System.Windows.Controls;
using DialogResult = System.Windows.Forms.DialogResult;
using WpfThemes.Dialogs;
using WpfThemes.Components.MessageBox;

namespace Launcher.Components.Settings
{
    /// <summary>
    /// Interaction logic for ConnectionSettings.xaml
    /// </summary>
    public partial class ConnectionSettings : UserControl, ISaveable, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ConnectionTypeProperty = DependencyProperty.Register(
            "ConnectionType",
            typeof(int),
            typeof(ConnectionSettings),
            new PropertyMetadata()
        );

        public static readonly DependencyProperty IPsProperty = DependencyProperty.Register(
            "IPs",
            typeof(string[]),
            typeof(ConnectionSettings),
            new PropertyMetadata()
        );

        public static readonly DependencyProperty PortsProperty = DependencyProperty.Register(
            "Ports",
            typeof(int[]),
            typeof(ConnectionSettings),
            new PropertyMetadata()
        );

        public static readonly DependencyProperty AvailableAdaptersProperty = DependencyProperty.Register(
            "AvailableAdapters",
            typeof(NetworkInterface[]),
            typeof(ConnectionSettings),
            new PropertyMetadata()
        );

        /// <summary>
        /// Holds the adapter exposed through SelectedNic, despite its registered name.
        /// </summary>
        public static readonly DependencyProperty SelectedDiscoveryIPProperty = DependencyProperty.Register(
            "SelectedDiscoveryIP",
            typeof(NetworkInterface),
            typeof(ConnectionSettings),
            new PropertyMetadata()
        );

        /// <summary>
        /// Registered under the name LocalOnly but backs the IsCluster wrapper; the value it stores
        /// is the negation of the persisted LocalOnly setting.
        /// </summary>
        public static readonly DependencyProperty IsClusterProperty = DependencyProperty.Register(
            "LocalOnly",
            typeof(bool),
            typeof(ConnectionSettings),
            new PropertyMetadata()
        );



        #region Properties

        public int ConnectionType
        {
            get => (int)GetValue(ConnectionTypeProperty);
            set => SetValue(ConnectionTypeProperty, value);
        }

        public string[] IPs
        {
            get => (string[])GetValue(IPsProperty);
            set => SetValue(IPsProperty, value);
        }

        public int[] Ports
        {
            get => (int[])GetValue(PortsProperty);
            set => SetValue(PortsProperty, value);
        }

        public NetworkInterface[] AvailableAdapters
        {
            get => (NetworkInterface[])GetValue(AvailableAdaptersProperty);
            set => SetValue(AvailableAdaptersProperty, value);
        }

        public NetworkInterface SelectedNic
        {
            get => (NetworkInterface)GetValue(SelectedDiscoveryIPProperty);
            set => SetValue(SelectedDiscoveryIPProperty, value);
        }



        #region Events
        /// <summary>
        /// Raised when cluster mode is switched on, carrying this control's TabIndex.
        /// </summary>
        public event EventHandler<ClusterModeChangedEventArgs> ClusterModeChanged;
        /// <summary>
        /// Raised when cluster mode is switched off, carrying this control.
        /// </summary>
        public event EventHandler<UncheckedClusterModeEventArgs> UncheckedClusterMode;
        public event PropertyChangedEventHandler PropertyChanged;



        #endregion

        public class ClusterModeChangedEventArgs
        {
            public int NewClusterIndex { get; set; }
        }

        public class UncheckedClusterModeEventArgs
        {
            public ConnectionSettings UncheckedCluster { get; set; }
        }
        #endregion



        #region Constructors

        public ConnectionSettings()
        {
            Utils.Log($"Initializing {GetType().Name}...");
            InitializeComponent();
            Utils.Log(GetType().Name + " initialized!");

            // Values are copied from the shared settings object here and reach it again only
            // through Save.
            ConnectionType  = CustomLauncherSettings.Singleton.ConnectionType;
            IPs             = CustomLauncherSettings.Singleton.MoreVizIPs;
            Ports           = CustomLauncherSettings.Singleton.MoreVizPorts;
            // IsCluster is the inverse of the stored LocalOnly flag.
            IsCluster     = !CustomLauncherSettings.Singleton.LocalOnly;

            AvailableAdapters = NetworkInterface.GetAllNetworkInterfaces();
            // With no stored adapter id, the first adapter is used. A stored id that matches no
            // current adapter leaves SelectedNic null, as does a machine with no adapters.
            if (CustomLauncherSettings.Singleton.SelectedNic == null)
            {
                SelectedNic = AvailableAdapters.FirstOrDefault();
            }
            else
            {
                SelectedNic = AvailableAdapters.Where(
                    ni => object.Equals(ni.Id, CustomLauncherSettings.Singleton.SelectedNic)
                ).FirstOrDefault();
            }

            // The view binds to this control's own properties.
            DataContext = this;
        }

        #endregion

        #region GUI functions

        private void Apply(object sender, RoutedEventArgs e)
        {
            Save();
        }

        public bool Save()
        {
            // IPs is rebuilt from the six text boxes, so the saved addresses are exactly what the
            // boxes show.
            IPs = GetIPsAsStrings();
            CustomLauncherSettings.Singleton.ConnectionType = ConnectionType;
            CustomLauncherSettings.Singleton.MoreVizIPs     = IPs;
            CustomLauncherSettings.Singleton.MoreVizPorts   = Ports;
            CustomLauncherSettings.Singleton.LocalOnly      = !IsCluster;

            // The command is sent whether or not an adapter is selected. Only the stored id is
            // guarded, so with no selection the previously saved id stays.
            IPDiscovery.Singleton.SendNICCommand(Utils.GetIPv4FromAdapter(SelectedNic));
            if (SelectedNic != null)
            {
                CustomLauncherSettings.Singleton.SelectedNic = SelectedNic.Id;
            }

            return true;
        }

        /// <summary>
        /// The six IP texts as the user left them in the view.
        /// </summary>
        public string[] GetIPsAsStrings()
        {
            // The order IP0 to IP5 gives slot indexes that line up with Ports; surrounding
            // whitespace is trimmed.
            return new[] { IP0, IP1, IP2, IP3, IP4, IP5 }.Select(box => box.Text.Trim()).ToArray();
        }

        private void FindIPs(object sender, RoutedEventArgs e)
        {
            // Broadcasts the ping and hands the UDP client to CheckReplies, which collects the
            // answers.
            ConnectionUtils.BroadcastCommand("talsalioPingPacket", CheckReplies);
        }

        private async void CheckReplies(UdpClient udp)
        {
            // Receive blocks, so the loop runs off the UI thread. Its only exit is an exception
            // from Receive, after which reply collection ends silently.
            await Task.Run(() =>
            {
                while (true)
                {
                    IPEndPoint replier = new IPEndPoint(IPAddress.Any, Launcher.Models.Ports.ClientCommandPort);
                    byte[] data;
                    try
                    {
                        data = udp.Receive(ref replier);
                        // Empty datagrams are ignored, and the loop waits for the next one.
                        if (data.Length == 0) continue;

                        // SaveReplies changes dependency properties, which belong to the UI
                        // thread, so each reply is marshalled there and fully processed before the
                        // next Receive.
                        Dispatcher.Invoke(() => SaveReplies(replier, data));
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            });
        }

        private void CheckIPNumber(object sender, RoutedEventArgs e)
        {
            ConnectionUtils.BroadcastCommand("talsalioPingPacket", CheckReplyNumber);
        }

        private async void CheckReplyNumber(UdpClient udp)
        {
            // A set of ip:port strings, so a client that replies more than once is counted once.
            var ips = new HashSet<string>();

            await Task.Run(() =>
            {
                while (true)
                {
                    IPEndPoint replier = new IPEndPoint(IPAddress.Any, Launcher.Models.Ports.ClientCommandPort);
                    try
                    {
                        byte[] data = udp.Receive(ref replier);
                        if (data.Length == 0) continue;

                        string ip = string.Join(".", data[4], data[5], data[6], data[7]);
                        int port = BitConverter.ToUInt16(data, 2);
                        ips.Add(string.Format("{0}:{1}", ip, port));

                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            });

            // Shown only after the receive loop has ended, listing each distinct responder.
            WpfThemes.Dialogs.MessageBox.Show(string.Format("Found {0} clients.\n{1}", ips.Count, string.Join("\n", ips)));
        }

        private void SaveReplies(IPEndPoint replier, byte[] data)
        {
            // Ports is copied because the property needs a different array instance for the change
            // to be noticed. IPs is edited in place and cloned at the end for the same reason.
            int[] ports = (int[])Ports.Clone();
            for (int i = 0; i < IPs.Length; i++)
            {
                if (IPs[i] != "0.0.0.0") continue;

                int port = BitConverter.ToUInt16(data, 2);
                string ip = string.Join(".", data[4], data[5], data[6], data[7]);

                bool found = false;
                for (int k = 0; k < IPs.Length; k++)
                {
                    if (IPs[k].Equals(ip) && ports[k] == port)
                    {
                        found = true;
                        break;
                    }
                }

                Utils.Log(string.Format("Received reply from {0} with IP {1}:{2}", replier, ip, port));
                if (found)
                {
                    Utils.Log("Combination already exists. Skipping...");
                    // Returns before the properties are reassigned, so the view is left untouched.
                    return;
                }

                Utils.Log("Adding to list...");
                IPs[i] = ip;
                ports[i] = port;
                // Only one slot is filled per reply.
                break;
            }
            IPs = (string[])IPs.Clone();
            Ports = ports;
        }

        private void ClearIPs(object sender, RoutedEventArgs e)
        {
            // A fresh zero-filled array of the same length, so every port becomes 0.
            int[] ports = new int[Ports.Length];
            for (int i = 0; i < IPs.Length; i++)
            {
                IPs[i] = "0.0.0.0";
            }
            // Cloning gives a new reference, so the change reaches the bindings.
            IPs = (string[])IPs.Clone();
            Ports = ports;
        }

        private void SettingsChanged(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            SettingsChanged();
        }

        private void SettingsChanged(object sender, EventArgs e)
        {
            SettingsChanged();
        }

        private void SettingsChanged()
        {
            // Marks both the general and the client settings as changed on the settings dialog.
            SettingsDialog.SettingsChanged = true;
            SettingsDialog.ClientSettingsChanged = true;
        }

        // PropertyChanged

        public bool IsCluster
        {
            get
            {
                return (bool)GetValue(IsClusterProperty);
            }
            set
            {
                // PropertyChanged is raised only when this setter is used from code; a binding
                // that writes the dependency property directly skips the wrapper.
                SetValue(IsClusterProperty, value);
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void UpdateClusterMode(object sender, RoutedEventArgs e)
        {
            // Acts only while the stored setting is still local-only, so checking again while
            // already in cluster mode does nothing.
            if (!CustomLauncherSettings.Singleton.LocalOnly)
            {
                return;
            }
            if (DataContext == null)
            {
                return;
            }
            // DataContext is this control, set in the constructor, so NewClusterIndex is this
            // control's own TabIndex.
            ClusterModeChanged?.Invoke(this, new ClusterModeChangedEventArgs
            {
                NewClusterIndex = ((ConnectionSettings)DataContext).TabIndex
            });

            // Must be cleared before CheckService, which returns early while LocalOnly is true.
            CustomLauncherSettings.Singleton.LocalOnly = false;

            CheckService();
            SettingsChanged();
        }

        private void CheckService()
        {
            string detail = "The moreViz Launcher could not detect any obtaVio Launcher Services running. Attempt to start the obtaVio Launcher Service now? (recommended)";
            string caption = "Discovery service is not running";
            string footer = null;

            // Any running process with this name counts as the service, and the prompt is skipped.
            Process[] processes = Process.GetProcessesByName("TALSALIOLauncherService");
            if (processes.Length >= 1)
            {
                // service already running. Ignore.
                return;
            }

            if (CustomLauncherSettings.Singleton.LocalOnly)
            {
                // Local only mode. Service not needed. Ignore.
                return;
            }

            // Yes tries to register and start the service; No or Ignore switch back to local-only
            // mode; any other result leaves the settings as they are.
            IMessageBoxButtons buttons = new YesNoOnceButtons();
            DialogResult result = WpfThemes.Dialogs.MessageBox.Show(detail, caption, buttons, footer);

            if (result == DialogResult.Yes)
            {
                IsCluster = true;

                // The runas verb asks for elevation. Both paths are relative to the current
                // working directory, which is why the failure log includes it.
                ProcessStartInfo registererInfo = new ProcessStartInfo
                {
                    FileName = "..\\Service\\ServiceRegisterer.exe",
                    Verb = "runas",
                };


                ProcessStartInfo nameServiceInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = "..\\Service\\TALSALIOLauncherService.exe",
                };
                
                try
                {
                    Utils.Log("Starting service registererererer...");
                    Process registerer = Process.Start(registererInfo);
                    // Waits at most 30 000 ms (30*1000) for the registerer and kills it if it is
                    // still running.
                    if (!registerer.WaitForExit(30*1000))
                    {
                        Utils.Log("Service registererererer took too long to die. Killing...");
                        registerer.Kill();
                    }
                }
                catch (System.ComponentModel.Win32Exception exception)
                {
                    Utils.Log("Couldn't start " + Path.GetFullPath(registererInfo.FileName) + ": " + exception.Message + "\nWorking directory: " + Directory.GetCurrentDirectory());
                    WpfThemes.Dialogs.MessageBox.Show("Couldn't start "
                        + Path.GetFullPath(registererInfo.FileName)
                        + " to stop the running service. Please make sure the path is correct and the executable hasn't been moved from its folder"
                    );
                    // This return still runs the finally block, so the service start below is
                    // attempted even when the registerer could not be launched.
                    return;
                }
                finally
                {
                    // Runs after the registerer exited, was killed or failed to start. Exceptions
                    // from the try other than Win32Exception still propagate after this block.
                    try
                    {
                        Utils.Log("Starting discovery service...");
                        Process.Start(nameServiceInfo);
                    }
                    catch (System.ComponentModel.Win32Exception exception)
                    {
                        Utils.Log("Couldn't start " + Path.GetFullPath(nameServiceInfo.FileName) + ": " + exception.Message + "\nWorking directory: " + Directory.GetCurrentDirectory());
                        WpfThemes.Dialogs.MessageBox.Show("Couldn't start "
                            + Path.GetFullPath(nameServiceInfo.FileName)
                            + ". Please make sure the path is correct and the executable hasn't been moved from its folder"
                        );
                    }
                }
            }

            if (result == DialogResult.Ignore || result == DialogResult.No)
            {
                // Reverts what UpdateClusterMode switched on and records that the service was
                // declined.
                CustomLauncherSettings.Singleton.NoServiceMode = true;
                IsCluster = false;
                CustomLauncherSettings.Singleton.LocalOnly = true;
            }
        }

        /// <summary>
        /// Unlike UpdateClusterMode, this does not check the stored flag first, so it raises the
        /// event on every uncheck that has a DataContext.
        /// </summary>
        private void RemovedClusterMode(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }
            UncheckedClusterMode?.Invoke(this, new UncheckedClusterModeEventArgs
            {
                UncheckedCluster = (ConnectionSettings)DataContext
            });
            CustomLauncherSettings.Singleton.LocalOnly = true;
            SettingsChanged();
        }

        #endregion
    }
}
