/*
 * Finds launcher services on the network over UDP and keeps the set of PCs it has found.
 * ConnectionUtils sends a broadcast command, parses the ';'-separated reply of a service into a
 * ParsedServiceResponse, and builds an entry for this machine from its screens. IPDiscovery is
 * used through its static Singleton. It sends discovery or NIC-change messages through its
 * PingerBase helpers. Its ListenForResponses override reads replies until a receive throws a
 * SocketException, then merges them into ConnectedPCs, marks PCs that did not answer as offline,
 * adds the local PC if no online local entry exists, and raises ConnectedPCsUpdated with the whole
 * set.
 */
using Launcher.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Launcher.Connection
{
    public static class ConnectionUtils
    {
        /// <summary>
        /// Broadcasts a given command to all reachable NICs on the command listener port
        /// </summary>
        /// <param name="command">A command that the launcher can parse and respond to</param>
        /// <param name="afterSending">
        ///    Action to do after sending the command to all available nic's- takes a UdpClient as a action parameter.
        /// </param>
        public static void BroadcastCommand(string command, Action<UdpClient> afterSending = null)
        {
            // The client is handed to afterSending, which owns it and can read replies on the same
            // socket; with no callback it is closed here.
            UdpClient globalSender = new UdpClient
            {
                EnableBroadcast = true
            };
            // With a 500 ms timeout, a Receive that afterSending runs on this client throws a
            // SocketException instead of blocking for ever when no reply comes.
            globalSender.Client.ReceiveTimeout = 500;
            // ReuseAddress lets this socket share a local address with other sockets bound to it.
            globalSender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            globalSender.MulticastLoopback = false;
            // The client is passed by ref, so the helper may replace it; afterSending and Close
            // then act on whatever instance it leaves in globalSender.
            Utils.UdpSendToAllInterfaces(Encoding.ASCII.GetBytes(command), Ports.ClientCommandPort, ref globalSender);
            afterSending?.Invoke(globalSender);
            if (afterSending == null)
            {
                globalSender.Close();
            }
        }

        /// <summary>
        /// Parses a service response and returns a servie instance
        /// </summary>
        /// <param name="serviceResponse">A service response string in the following format:
        /// {IP};{ServiceId};{MachineName};{MonitorCount};{Monitor1Resolution};{MoitorNResoltuion}...
        /// Example:
        /// 127.0.0.1;35f5e650-9eab-4f3f-9de7-4038521f5fe8;DESKTOP-EXAMPLE;3;3440x1440;1920x1080;1366x768</param>
        /// <returns>An instance of a service class if parsing was successful, otherwise null</returns>
        public static ParsedServiceResponse ParseServiceResponse(string serviceResponse)
        {
            // An input with no ';' gives a single element, and the count check below rejects it.
            string[] values = serviceResponse.Split(';');

            // The first four fields (IP, service id, machine name, monitor count) are required;
            // the resolutions follow them.
            if (values.Length < 4)
            {
                Utils.Log($"Not enough arguments to parse from the response: {serviceResponse}");
                return null;
            }

            if (!IPAddress.TryParse(values[0], out IPAddress ip))
            {
                Utils.Log($"IP in response is invalid: {values[0]}");
                return null;
            }

            if (!Guid.TryParse(values[1], out Guid serviceId))
            {
                Utils.Log($"ServiceId in response is invalid: {values[1]}");
                return null;
            }

            if (!int.TryParse(values[3], out int monitorCount))
            {
                Utils.Log($"MonitorCount could not be parsed: {values[3]}");
                return null;
            }

            // A count of zero is accepted and gives an empty Monitors array.
            if (monitorCount < 0)
            {
                Utils.Log($"MonitorCount is invalid: {values[3]}");
                return null;
            }

            if (monitorCount > values.Length - 4)
            {
                Utils.Log($"There are not enough resolutions for all the screens.\n" +
                    $"Monitor count: {monitorCount}\n" +
                    $";-separated values: {values.Length}");

                return null;
            }

            // Build a proper resolutions array
            MonitorInfo[] monitors = new MonitorInfo[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                // "3440x1440" gives width 3440 and height 1440. Parts after the second are
                // ignored, and a side that does not parse stays 0 because TryParse writes 0 on
                // failure.
                string[] resolution = values[4 + i].Split('x');
                int width = 0;
                int height = 0;

                if (resolution.Length >= 2)
                {
                    int.TryParse(resolution[0], out width);
                    int.TryParse(resolution[1], out height);
                }
                else
                {
                    Utils.Log($"Invalid resolution detected. Setting resolution to 0x0");
                }

                monitors[i] = new MonitorInfo(width, height);
            }


            // Assemble the service instance
            return new ParsedServiceResponse
            {
                ServiceId = serviceId,
                Ip = ip,
                MachineName = values[2],
                Monitors = monitors
            };
        }

        /// <summary>
        /// The connection and display endpoints are both the selected NIC's address on
        /// UdpCommandPort. Each screen's resolution is queried by its device name, in the order of
        /// Monitors.Screens.
        /// </summary>
        public static ConnectedPC GetLocalPC()
        {
            IPEndPoint connectionIP = new IPEndPoint(Utils.FindIpAddress(CustomLauncherSettings.Singleton.SelectedNic), Ports.UdpCommandPort);

            var monitorResolutions = Monitors.Screens.Select(s =>
            {
                var res = ResolutionFinder.GetResolution(s.DeviceName);
                return new MonitorInfo(res.Size.Width, res.Size.Height);
            })
            .ToArray();

            return new ConnectedPC(connectionIP, connectionIP)
            {
                IsLocal = true,
                Status = ConnectionStatus.Online,
                MachineName = Environment.MachineName,
                ServiceId = CustomLauncherSettings.Singleton.ServiceId,
                Monitors = new System.Collections.ObjectModel.ObservableCollection<MonitorInfo>(monitorResolutions)
            };
        }
    }

    public class IpListUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Handlers receive the live ConnectedPCs set itself, not a copy, so later discovery rounds
        /// change what they hold.
        /// </summary>
        public HashSet<ConnectedPC> NewPCs { get; set; }
    }

    public class IPDiscovery : PingerBase
    {
        /// <summary>
        /// Created through the parameterless constructor, which passes no ports to the base.
        /// TcpConnection reads ConnectedPCs through this instance.
        /// </summary>
        public static IPDiscovery Singleton = new IPDiscovery();

        public event EventHandler<IpListUpdatedEventArgs> ConnectedPCsUpdated;
        /// <summary>
        /// Membership and the lookups in ListenForResponses depend on ConnectedPC's Equals and
        /// GetHashCode. A reply counts as a known PC whenever those say it is equal.
        /// </summary>
        public HashSet<ConnectedPC> ConnectedPCs { get; } = new HashSet<ConnectedPC>();

        public IPDiscovery(int udpCommandPort, int udpResponsePort)
            : base(udpCommandPort, udpResponsePort, 100)
        {
        }

        public IPDiscovery()
        {

        }

        public async Task PingServices()
        {
            // The discovery message is only the 4-byte command code, in machine byte order.
            byte[] message = BitConverter.GetBytes((int)Command.Discovery);

            await PingWithResponse(message);
        }

        public void SendNICCommand(IPAddress ip)
        {
            // The message is the 4-byte ChangeNIC code followed by the raw address bytes, 4 for
            // IPv4 and 16 for IPv6. It is sent without waiting for replies.
            byte[] message = BitConverter.GetBytes((int)Command.ChangeNIC).Concat(ip.GetAddressBytes()).ToArray();

            PingOnly(message);
        }

        protected override void ListenForResponses()
        {
            // This set starts with every PC already known, and each one that answers is removed.
            // What remains after the loop is the PCs that were silent this round. PCs first seen
            // in this round are never in it.
            HashSet<ConnectedPC> offlinePcs = new HashSet<ConnectedPC>(ConnectedPCs);
            IPAddress localIp = Utils.FindIpAddress(CustomLauncherSettings.Singleton.SelectedNic);
            // If an online local entry already exists, the fallback local entry at the end is not
            // added again.
            bool localIpFound = ConnectedPCs.Any(pc => pc.IsLocal && pc.Status == ConnectionStatus.Online);
            while (true)
            {
                try
                {
                    // Receive overwrites this endpoint with the actual sender of the reply.
                    IPEndPoint responseSender = new IPEndPoint(IPAddress.Any, Ports.UdpCommandPort);
                    byte[] response = UdpClient.Receive(ref responseSender);
                    // Replies of 4 bytes or less, such as a bare command code, are skipped. Longer
                    // ones are read as ASCII service responses.
                    if (response.Length > sizeof(int))
                    {
                        string serviceResponse = Encoding.ASCII.GetString(response);
                        ParsedServiceResponse parsedResponse = ConnectionUtils.ParseServiceResponse(serviceResponse);

                        if (parsedResponse == null)
                        {
                            Utils.Log("Could not parse a response: " + serviceResponse);
                            continue;
                        }

                        // Create connection and display info
                        IPEndPoint connIP = new IPEndPoint(parsedResponse.Ip, responseSender.Port);
                        ConnectedPC newPC = new ConnectedPC(connIP, responseSender, parsedResponse.ServiceId)
                        {
                            MachineName = parsedResponse.MachineName,
                        };
                        if (!ConnectedPCs.Contains(newPC))
                        {
                            ConnectedPCs.Add(newPC);
                        }
                        else
                        {
                            offlinePcs.Remove(newPC);
                        }

                        // First returns the instance stored in the set, so the updates below apply
                        // to that stored object. For a newly added PC, that object is newPC
                        // itself.
                        ConnectedPC existingPC = ConnectedPCs.First(pc => Equals(pc, newPC));
                        existingPC.Status = ConnectionStatus.Online;
                        // IsLocal is computed from DisplayIP before the next statement replaces it
                        // with connIP.
                        existingPC.IsLocal = Equals(existingPC.DisplayIP.Address, localIp);
                        existingPC.DisplayIP = connIP;
                        existingPC.Monitors = new System.Collections.ObjectModel.ObservableCollection<MonitorInfo>(parsedResponse.Monitors);
                        if (existingPC.IsLocal)
                        {
                            localIpFound = true;
                        }
                    }
                }
                catch (SocketException)
                {
                    // Any socket error, the receive timeout included, ends the round. Other
                    // exception types are not caught here.
                    break;
                }
            }

            foreach (ConnectedPC pc in offlinePcs)
            {
                // A silent PC is marked offline only when its own ShouldSetOffline allows it;
                // otherwise it keeps its status for this round.
                if (pc.ShouldSetOffline)
                {
                    pc.Status = ConnectionStatus.Offline;
                }
            }

            if (!localIpFound)
            {
                ConnectedPCs.Add(ConnectionUtils.GetLocalPC());
            }

            // The event is raised with a null sender after every round, whether or not anything
            // changed.
            ConnectedPCsUpdated?.Invoke(null, new IpListUpdatedEventArgs
            {
                NewPCs = ConnectedPCs
            });
        }

        public void RemoveIPAddress(ConnectedPC pc)
        {
            // Removal uses ConnectedPC equality, and the event is raised even if the PC was not in
            // the set.
            ConnectedPCs.Remove(pc);
            ConnectedPCsUpdated?.Invoke(null, new IpListUpdatedEventArgs
            {
                NewPCs = ConnectedPCs
            });
        }
    }
}
