/*
 * Runs the launcher's TCP side: starting and stopping client processes, either locally or through
 * remote services, and tracking which ones run. StartListener runs a background loop that accepts
 * one connection at a time; a ClientClosed message there goes to OnClientClosed, which updates
 * RunningClients and raises ClientsStopped. StartClients chooses between launching every instance
 * locally and grouping the instance settings by the PCs in IPDiscovery.Singleton. In the grouped
 * case it first syncs settings, then sends a StartClient command to each PC. Outgoing commands are
 * framed by SendCommand as a 4-byte size, a 4-byte command code and an optional payload.
 * KillAllClients stops local processes, sends StopClient to each configured address and clears the
 * tracking state.
 */
using Launcher.Models;
using Launcher.Models.Events;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using WpfThemes.Dialogs;

namespace Launcher.Connection
{
    public static class TcpConnection
    {
        /// <summary>
        /// Processes started on this machine. Their lock also guards the RunningClients changes
        /// made in the local start, exit and kill paths.
        /// </summary>
        private static readonly List<Process> _localProcesses = new List<Process>();
        private static Task listenerTask;
        /// <summary>
        /// Maps a PC to the instance numbers started on it. Every value stored in the shown code is
        /// true, and keys match through ConnectedPC equality.
        /// </summary>
        public static Dictionary<ConnectedPC, Dictionary<int, bool>> RunningClients { get; private set; } = new Dictionary<ConnectedPC, Dictionary<int, bool>>();
        public static bool AreClientsRunning { get; private set; }

        /// <summary>
        /// Global tcp client cleanup event
        /// </summary>
        public static event EventHandler<ClientStoppedEventArgs> ClientsStopped;

        /// <summary>
        /// Starts the connection loops on a new thread
        /// </summary>
        public static void StartListener()
        {
            listenerTask = Task.Run(ListenForCommands);
            FailFastException.FailFastOnException(listenerTask);
        }

        /// <summary>
        /// Constantly listens for TCP traffic and reacts accordingly - should be run asynchronously
        /// </summary>
        private static void ListenForCommands()
        {
            // Only one connection is handled at a time, and each is read and then closed.
            TcpListener tcpListener = new TcpListener(IPAddress.Any, Ports.TcpResponsePort);
            tcpListener.Server.ReceiveBufferSize = Ports.TcpBufferSize;
            tcpListener.Start();
            // This buffer is reused for every connection, so bytes past dataReceived are left over
            // from earlier messages. Consumers must use only the length they are given.
            byte[] incomingBuffer = new byte[Ports.TcpBufferSize];

            while (true)
            {
                Utils.Log("Listening for TCP commands in launcher...");
                TcpClient tcpClient = tcpListener.AcceptTcpClient();
                try
                {
                    byte[] commandBytes = new byte[sizeof(int)];
                    NetworkStream networkStream = tcpClient.GetStream();
                    // The first 4 bytes of a connection are the command code; everything after
                    // them is payload.
                    networkStream.Read(commandBytes, 0, sizeof(int));


                    // The payload is read until the sender closes the connection, so one split
                    // across TCP segments arrives whole.
                    int dataReceived = 0, count;
                    // Once the buffer is full the requested count becomes zero, Read returns 0 and
                    // the loop ends, so at most TcpBufferSize payload bytes are kept.
                    while ((count = networkStream.Read(incomingBuffer, dataReceived, Ports.TcpBufferSize - dataReceived)) > 0)
                        dataReceived += count;

                    Command command = (Command)BitConverter.ToInt32(commandBytes, 0);
                    IPEndPoint ip = (IPEndPoint)tcpClient.Client.RemoteEndPoint;
                    Utils.Log($"Received {command} command from {ip.Address}");

                    // Only ClientClosed is handled; any other command is read and then ignored.
                    switch (command)
                    {
                        case Command.ClientClosed:
                            OnClientClosed(incomingBuffer, dataReceived, ip);
                            break;
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                    // A peer that resets the connection mid-read ends only this connection.
                    Utils.Log($"Reading a command failed: {e.Message}");
                }
                finally
                {
                    tcpClient.Close();
                }
            }
        }

        /// <summary>
        /// Action to do when a client is closed at the client service level- connected to the <see cref="ClientsStopped"/> event
        /// </summary>
        /// <param name="data">The bytes containing at least an instance (4 bytes/32bits) followed by a serializeable ParsedServiceResponse</param>
        /// <param name="length">The ending index to look for the remaining ParsedServiceResponse data string</param>
        public static void OnClientClosed(byte[] data, int length, IPEndPoint caller)
        {
            // The payload must hold at least 5 bytes, the 4-byte instance number plus one byte
            // that is skipped. It must also fit within data.
            if (data == null || length < sizeof(int) + 1 || length > data.Length)
            {
                Utils.Log($"Received a ClientClosed message with an invalid length: {length}");
                return;
            }

            int instance = BitConverter.ToInt32(data, 0);
            // The service text starts after the instance number and the one skipped byte. Example:
            // a length of 60 decodes 55 characters starting at index 5.
            string parsedServiceResponseData = Encoding.ASCII.GetString(data, sizeof(int) + 1, length - (sizeof(int) + 1));
            ParsedServiceResponse parsedResponse = ConnectionUtils.ParseServiceResponse(parsedServiceResponseData);
            if (parsedResponse == null)
            {
                return;
            }

            // The PC is found by the ServiceId inside the payload, not by the endpoint the message
            // came from.
            ConnectedPC callerPC = IPDiscovery.Singleton.ConnectedPCs.FirstOrDefault(p => Equals(p.ServiceId, parsedResponse.ServiceId));

            if (callerPC == null)
            {
                return;
            }

            if (RunningClients.ContainsKey(callerPC) && RunningClients[callerPC].ContainsKey(instance))
            {
                RunningClients[callerPC].Remove(instance);
            }

            // The event is raised even when that instance was not tracked, but only for a service
            // known to IPDiscovery.
            ClientsStopped?.Invoke(null, new ClientStoppedEventArgs
            {
                ServiceId = parsedResponse.ServiceId,
                IP = parsedResponse.Ip.ToString(),
                Instance = instance
            });

            // An emptied entry is dropped. When no PC is left, AreClientsRunning becomes false.
            if (RunningClients.ContainsKey(callerPC) && RunningClients[callerPC].Count < 1)
            {
                RunningClients.Remove(callerPC);

                if (RunningClients.Count < 1)
                {
                    AreClientsRunning = false;
                }
            }
        }

        /// <summary>
        /// Sends the settings in JSON format to an IPEndPoint as a TCP packet
        /// </summary>
        /// <param name="settings">The collection of <see cref="ClientInstanceSettings"/> to send to the remote launcher instance</param>
        /// <param name="ip">The IP to connect to- should be the service tcp listener port</param>
        public static void SendSettings(ClientInstanceSettings[] settings, IPEndPoint ip)
        {
            if (ip == null)
            {
                return;
            }

            // The settings go as UTF-8 JSON in the payload of a SaveSettings command.
            string json = JsonConvert.SerializeObject(settings);
            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);

            SendCommand(ip, Command.SaveSettings, jsonBytes);
        }

        public static void SendSettings()
        {
            // Only remote PCs are included, keyed by address. Distinct gives a machine with
            // several entries one send, and the port is replaced with TcpPort.
            IEnumerable<string> ips = IPDiscovery.Singleton.ConnectedPCs
                .Where(pc => !pc.IsLocal)
                .Select(pc => pc.ConnectionIP.Address.ToString())
                .Distinct();

            Utils.Log($"Sending settings to {ips.Count()} PCs...");
            foreach (string ip in ips)
            {
                Utils.Log("Sending settings to " + ip);
                SendSettings(CustomLauncherSettings.Singleton.InstanceSettings.ToArray(),
                    new IPEndPoint(IPAddress.Parse(ip), Ports.TcpPort));

            }
        }

        /// <summary>
        /// A null pc means this machine, so the monitor ids are shown locally; otherwise the remote
        /// PC is asked to show them. Any exception is logged, not rethrown.
        /// </summary>
        public static void IdentifyMonitors(ConnectedPC pc)
        {
            try
            {
                if (pc == null)
                {
                    Monitors.Show();
                }
                else
                {
                    SendCommand(pc.ConnectionIP, Command.ShowMonitorId);
                }
            }
            catch (Exception e)
            {
                Utils.Log("Could not execute IdentifyMonitors command with error message : " + e.Message);
            }
        }

        /// <summary>
        /// Sends a command to a defined IP and Port with a 200ms hard timeout
        /// </summary>
        /// <param name="ip">Where to connect to- mandated since no default can currently be defined</param>
        /// <param name="command">An enum representing an action to take on the remote end of the connection</param>
        public static bool SendCommand(IPEndPoint ip, Command command, byte[] additionalData = null)
        {
            // The using block disposes the client on every return path, which also abandons a
            // connect that has not finished.
            using (TcpClient tcpClient = new TcpClient { SendTimeout = 200 })
            {
                IAsyncResult asyncResult = tcpClient.BeginConnect(ip.Address, ip.Port, null, null);
                // Connecting may take at most 200 ms. If it takes longer, false is returned and
                // nothing is sent.
                bool success = asyncResult.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(200));
                if (!success)
                {
                    Utils.Log($"Could not connect to {ip} to send command {command}");
                    return false;
                }

                try
                {
                    // A refused connection throws here and is reported like a failed send.
                    tcpClient.EndConnect(asyncResult);
                    // The size header counts the command code and the payload but not itself.
                    // Example: an 8-byte payload gives a header of 12 and 16 bytes on the wire.
                    int packetSize = sizeof(int);
                    if (additionalData != null)
                    {
                        packetSize += additionalData.Length;
                    }
                    SendSizeHeader(tcpClient, packetSize);
                    SendCommand(tcpClient, command);

                    if (additionalData != null)
                    {
                        tcpClient.GetStream().Write(additionalData, 0, additionalData.Length);
                    }
                }
                catch (Exception e)
                {
                    Utils.Log($"Could not send data to connected IP {ip}: {e.Message}");
                    return false;
                }
            }
            // True means the bytes were written, not that the remote side acted on them.
            return true;
        }

        /// <summary>
        /// The PC's entry is reset before sending, so an earlier instance set is replaced. The
        /// instance numbers are packed as consecutive 4-byte values, so [0, 2] becomes an 8-byte
        /// payload. If the send fails, the entry stays empty, and only the local PC falls back to
        /// starting the processes itself.
        /// </summary>
        private static void StartClients(int[] instances, ConnectedPC pc)
        {
            if (pc == null) { return; }
            RunningClients[pc] = new Dictionary<int, bool>(instances.Length);

            byte[] packet = new byte[instances.Length * sizeof(int)];


            for (int i = 0; i < instances.Length; i++)
            {
                byte[] instance = BitConverter.GetBytes(instances[i]);
                for (int j = 0; j < instance.Length; j++)
                {
                    packet[(i * sizeof(int)) + j] = instance[j];
                }
            }

            if (!SendCommand(pc.ConnectionIP, Command.StartClient, packet))
            {
                Utils.Log($"Could not start clients through service for {pc.ConnectionIP}");
                if (pc.IsLocal) { StartLocally(instances); }
                return;
            }

            for (int i = 0; i < instances.Length; i++)
            {
                RunningClients[pc][instances[i]] = true;
            }
        }

        public static bool RestartClients()
        {
            // This only restarts anything if clients are already marked as running; otherwise it
            // returns false with no action.
            if (!AreClientsRunning) { return false; }

            KillAllClients();
            return StartClients();
        }

        public static bool StartClients()
        {
            // Candidates are PCs with an endpoint that are not offline. The local PC is sorted
            // first, so it wins when several PCs match one instance in the grouping below.
            var connectedPCs = IPDiscovery.Singleton.ConnectedPCs.Where(pc => pc.ConnectionIP != null && pc.Status != ConnectionStatus.Offline).OrderByDescending(pc => pc.IsLocal ? 1 : 0).ToArray();
            Utils.Log("Available IPs: [" + string.Join(", ", connectedPCs.Select(i => i.ConnectionIP.ToString())) + "]");

            string localIp = Utils.FindIpAddress(CustomLauncherSettings.Singleton.SelectedNic).ToString();
            // All is true on an empty sequence, so with no instance settings every instance is
            // started locally. The same happens when every configured IP equals this machine's
            // address, or when LocalOnly is set.
            if (CustomLauncherSettings.Singleton.InstanceSettings.Select(s => s.IpAddress).Distinct().All(ip => Equals(ip, localIp)) || CustomLauncherSettings.Singleton.LocalOnly)
            {
                return StartLocally();
            }

            if (connectedPCs.Length < 1)
            {
                if (WpfThemes.Dialogs.MessageBox.Show("We couldn't find any PCs running the moreViz Launcher Service. Do you want to launch on local PC?", "Launch On Local PC?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    return StartLocally();
                }
                else
                {
                    AreClientsRunning = false;
                    return false;
                }
            }


            Utils.Log("Syncing settings with all PCs before launching");
            // Settings are synced before any start command is sent, so remote services launch with
            // the current configuration.
            SendSettings();

            bool missingClients = false;
            // Entries whose IpAddress is blank or not an IP are skipped. Each remaining entry goes
            // to the first candidate whose ServiceId matches SelectedService or whose address
            // equals the configured IP; an entry with no match sets missingClients. Aggregate runs
            // before the loop body, so the flag is final when it is checked.
            foreach (var group in CustomLauncherSettings.Singleton.InstanceSettings
                .Where(s => !string.IsNullOrWhiteSpace(s.IpAddress) && IPAddress.TryParse(s.IpAddress, out _))
                .Aggregate(new Dictionary<ConnectedPC, List<int>>(), (accum, next) =>
                {
                    var targetPC = connectedPCs.FirstOrDefault(pc => Equals(pc.ServiceId, next.SelectedService) || Equals(pc.ConnectionIP.Address, IPAddress.Parse(next.IpAddress)));
                    if (targetPC != null)
                    {
                        if (!accum.ContainsKey(targetPC))
                        {
                            accum[targetPC] = new List<int>();
                        }
                        accum[targetPC].Add(next.Index);
                    }
                    else
                    {
                        missingClients = true;
                    }
                    return accum;
                }))
            {
                Utils.Log($"Sending clients {string.Join(", ", group.Value)} to {group.Key.ConnectionIP}");
                StartClients(group.Value.ToArray(), group.Key);
            }
            if (missingClients)
            {
                WpfThemes.Dialogs.MessageBox.Show("Some clients have an invalid IP and will not be started. Please select an IP from the client settings IP dropdown");
            }

            // Clients are marked running even if some of the per-PC sends failed.
            AreClientsRunning = true;
            return true;
        }

        /// <summary>
        /// Starts the given clients on the local machine
        /// </summary>
        private static bool StartLocally(int[] instances)
        {
            Utils.Log($"Starting {instances.Length} clients locally");
            for (int i = 0; i < instances.Length; i++)
            {
                int instanceNumber = instances[i];
                string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\Client\moreViz.exe");
                string iniPath = Utils.GetIniPath(instanceNumber);
                string arguments = $"-i \"{iniPath}\" -n -m";
                if (CustomLauncherSettings.Singleton.InstanceSettings[instanceNumber].EnableManusGlove)
                {
                    // The -g flag is added only when the instance has the glove option enabled.
                    arguments = $"-i \"{iniPath}\" -g -n -m";
                }
                try
                {
                    Utils.Log("Starting moreViz with parameters: " + fileName + " " + arguments);
                    ProcessStartInfo processStartInfo = new ProcessStartInfo
                    {
                        FileName = fileName,
                        Arguments = arguments
                    };

                    ClientProcess clientProcess = new ClientProcess
                    {
                        StartInfo = processStartInfo,
                        InstanceNumber = instanceNumber,
                        EnableRaisingEvents = true
                    };
                    // The handler is attached before Start, and EnableRaisingEvents is set, so
                    // Exited fires even for a process that ends at once.
                    clientProcess.Exited += CheckForRemainingClients;
                    clientProcess.Start();
                    ConnectedPC localPC = ConnectionUtils.GetLocalPC();
                    lock (_localProcesses)
                    {
                        _localProcesses.Add(clientProcess);

                        if (!RunningClients.ContainsKey(localPC))
                        {
                            RunningClients.Add(localPC, new Dictionary<int, bool>());
                        }
                        RunningClients[localPC].Add(instanceNumber, true);
                    }

                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    Utils.Log("Couldn't start moreViz in " + Path.GetFullPath(fileName) + " with ini file " + iniPath + ":\n" + ex.Message);
                }
            }
            // Always returns true, even when some processes failed to start.
            return true;
        }

        /// <summary>
        /// Starts instances 0 through NumberOfInstances - 1.
        /// </summary>
        static bool StartLocally() => StartLocally(Enumerable.Range(0, CustomLauncherSettings.Singleton.NumberOfInstances).ToArray());

        /// <summary>
        /// Client cleanup- used on local processes (exit event)
        /// </summary>
        private static void CheckForRemainingClients(object sender, EventArgs e)
        {
            ClientProcess clientProcess = (ClientProcess)sender;
            ConnectedPC localPC = ConnectionUtils.GetLocalPC();
            lock (_localProcesses)
            {
                _localProcesses.Remove(clientProcess);

                // KillAllClients may have dropped the entry meanwhile. As in OnClientClosed, an
                // emptied entry is removed, and AreClientsRunning turns false when none is left.
                if (!RunningClients.TryGetValue(localPC, out Dictionary<int, bool> instances))
                {
                    return;
                }
                instances.Remove(clientProcess.InstanceNumber);
                if (instances.Count < 1)
                {
                    RunningClients.Remove(localPC);

                    if (RunningClients.Count < 1)
                    {
                        AreClientsRunning = false;
                    }
                }
            }
            // The event is raised outside the lock, and it carries no ServiceId for local clients.
            ClientsStopped?.Invoke(null, new ClientStoppedEventArgs
            {
                IP = localPC.ConnectionIP.Address.ToString(),
                Instance = clientProcess.InstanceNumber
            });
            clientProcess.Dispose();
        }

        /// <summary>
        /// The Exited handler is detached first, so exits caused here do not run
        /// CheckForRemainingClients. Each process is then asked to close its main window and given
        /// up to 5 seconds.
        /// </summary>
        public static void KillAllClients()
        {
            Utils.Log("Killing all the locals...");
            lock (_localProcesses)
            {
                foreach (Process localProcess in _localProcesses)
                {
                    if (localProcess != null)
                    {
                        if (!localProcess.HasExited)
                        {
                            localProcess.EnableRaisingEvents = false;
                            localProcess.Exited -= CheckForRemainingClients;
                        }

                        if (!localProcess.HasExited)
                        {
                            localProcess.CloseMainWindow();
                            // A client without a main window, or one that ignores the request, is
                            // killed.
                            if (!localProcess.WaitForExit(5000))
                            {
                                localProcess.Kill();
                            }
                        }
                        localProcess.Dispose();
                    }
                }
                _localProcesses.Clear();
            }

            Utils.Log("All units execute order 66!");
            // StopClient goes to each distinct configured address on TcpPort, the local one
            // included. Values that are not IPs are skipped, and each send is bounded by
            // SendCommand's 200 ms connect limit.
            foreach (string ip in CustomLauncherSettings.Singleton.InstanceSettings.Select(s => s.IpAddress).Distinct())
            {
                if (!IPAddress.TryParse(ip, out IPAddress address))
                {
                    continue;
                }
                SendCommand(new IPEndPoint(address, Ports.TcpPort), Command.StopClient);
            }
            lock (_localProcesses)
            {
                // The tracking state is cleared under the same lock the exit handler uses, after
                // all local processes are gone.
                AreClientsRunning = false;
                RunningClients.Clear();
            }
        }

        /// <summary>
        /// The 4-byte command code is written in machine byte order. SendCommand writes it after
        /// the size header and before the payload.
        /// </summary>
        private static void SendCommand(TcpClient tcpClient, Command command)
        {
            byte[] commandBytes = BitConverter.GetBytes((int)command);
            tcpClient.GetStream().Write(commandBytes, 0, commandBytes.Length);
        }

        private static void SendSizeHeader(TcpClient tcpClient, int size)
        {
            // The size is written as a 4-byte integer in machine byte order, ahead of the command
            // code.
            byte[] commandBytes = BitConverter.GetBytes(size);
            tcpClient.GetStream().Write(commandBytes, 0, commandBytes.Length);
        }
    }
}
