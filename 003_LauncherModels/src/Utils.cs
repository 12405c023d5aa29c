/*
 * Collects shared launcher helpers: paths under the user's local application data folder, packing
 * IPv4 addresses into ints and back, broadcasting a UDP datagram on each active IPv4 interface,
 * choosing a local IPv4 address, and appending to a log file. The path helpers create their
 * folders on each call, so returned paths can be written at once. Log retries while the file is
 * busy.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Launcher.Models
{
    public static class Utils
    {
        // PATHS TO FILES ON USER'S COMPUTER
        public static readonly string TempPath       = Path.GetTempPath();
        public static readonly string AppLocalPath   = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        
        public static readonly string ClientName     = "moreViz";
        public static readonly string SelectedNicRegistryName = "SelectedNic";
        public static readonly string ServiceId = "ServiceId";

        /// <summary>
        /// Teacher avatars, numbered after the twelve pickable avatars (ids 0 to 11).
        /// </summary>
        public enum AvatarType
        {
            Teacher1Avatar = 12,
            Teacher2Avatar,
            Teacher1AvatarExternalCamera,
            Teacher2AvatarExternalCamera
        }

        public static string GetTempIniPath() => Path.Combine(TempPath, ClientName + "_Temp.ini");
 
        /// <summary>
        /// For index 2 this yields the settings folder plus {ClientName}2.ini.
        /// </summary>
        public static string GetIniPath(int index) => GetSettingsPath(GetIniFilename(index));
        
        public static string GetIniFilename(int index) => $"{ClientName}{index}.ini";

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder exists, so repeated calls are
        /// harmless; with no filename the folder path itself is returned, ending in a backslash.
        /// </summary>
        public static string GetLauncherSettingsPath(string filename = "")
        {
            string launcherFolderPath = $@"{AppLocalPath}\{ClientName}\Launcher\";
            Directory.CreateDirectory(launcherFolderPath);
            return launcherFolderPath + filename;
        }

        public static string GetSettingsPath(string filename = "")
        {
            string settingFilesFolderPath = $@"{AppLocalPath}\{ClientName}\";
            Directory.CreateDirectory(settingFilesFolderPath);
            return settingFilesFolderPath + filename;
        }

        public static void UdpSendToAllInterfaces(byte[] data, int port)
        {
            // Broadcast is enabled so sends to subnet broadcast addresses are allowed; the client
            // is closed once the overload has sent on every interface.
            UdpClient udpClient = new UdpClient
            {
                EnableBroadcast = true,
                MulticastLoopback = false
            };
            udpClient.Client.ReceiveTimeout = 100;
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            
            UdpSendToAllInterfaces(data, port, ref udpClient);
            udpClient.Close();
        }

        public static int IPToInt(string ip)
        {
            string[] bytes = ip.Split('.');
            if (bytes.Length != 4) { return 0; }

            int ipAddress = 0;
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    ipAddress += (byte.Parse(bytes[i]) << ((3 - i) * 8));
                }
                catch (Exception e)
                {
                    Log("Couldn't parse some byte: " + e.Message);
                    return 0;
                }
            }
            
            return ipAddress;
        }

        public static string IntToIP(int ip)
        {
            string ipAddress = "";
            for (int i = 0; i < 4; i++)
            {
                int shiftAmt = (3 - i) * 8;
                // Masking after the shift clears the sign bits that >> copies in for negative
                // values, so each part is 0 to 255; 167772161 gives back 10.0.0.1.
                ipAddress += (((ip & (0xFF << shiftAmt)) >> shiftAmt) & 0xFF) + ".";
            }
            return ipAddress.Substring(0, ipAddress.Length - 1);
        }
        
        /// <summary>
        /// Uses the caller's client, so its options apply and it is not closed here.
        /// </summary>
        public static void UdpSendToAllInterfaces(byte[] data, int port, ref UdpClient udpClient)
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.NetworkInterfaceType.Equals(NetworkInterfaceType.Loopback) ||
                    networkInterface.OperationalStatus == OperationalStatus.Down)
                {
                    continue;
                }

                foreach (UnicastIPAddressInformation addr in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (addr.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    
                    byte[] ipBytes = addr.Address.GetAddressBytes();
                    byte[] maskBytes = addr.IPv4Mask.GetAddressBytes();
                    byte[] zeroBytes = new byte[4];
                    
                    if (ipBytes.SequenceEqual(zeroBytes)) continue;

                    for (int i = 0; i < 4; i++) // Construct the broadcast IP
                    {
                        ipBytes[i] |= (byte)~maskBytes[i];
                    }
                    // A failed send on one interface is ignored so the remaining interfaces still
                    // get the datagram.
                    IPEndPoint endPoint = new IPEndPoint(new IPAddress(ipBytes), port);
                    
                    // Send a message to each broadcast endpoint (per NIC)
                    try { udpClient.Send(data, data.Length, endPoint); }
                    catch (SocketException) { }
                }
                    
            }
        }

        public static IPAddress FindIpAddress()
        {
            try
            {
                // Connecting a UDP socket sends no packet; it only makes the OS choose a route, so
                // LocalEndPoint shows the address of the interface that reaches a public host.
                // Without a route the connect throws and loopback is returned.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
                {
                    socket.Connect("8.8.8.8", 65530);
                    return (socket.LocalEndPoint as IPEndPoint).Address;
                }
            }
            catch (Exception)
            {
                return IPAddress.Loopback;
            }
        }

        /// <summary>
        /// nic is a NetworkInterface Id, and that adapter's first IPv4 address is used. When nic is
        /// blank, unknown or has no IPv4 address, the default-route address is used instead, logged
        /// whenever nic was not null.
        /// </summary>
        public static IPAddress FindIpAddress(string nic)
        {
            IPAddress ipToUse = null;
            if (!string.IsNullOrWhiteSpace(nic))
            {
                NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                                                           .FirstOrDefault(n => Equals(n.Id, nic));
                if (adapter != null)
                {
                    ipToUse = adapter.GetIPProperties().UnicastAddresses
                                     .FirstOrDefault(addr => addr.Address.AddressFamily ==
                                                             AddressFamily.InterNetwork)?.Address;
                }
            }
            if (ipToUse == null)
            {
                if (nic != null) { Log($"NIC {nic} is not available. Using global IP"); }
                ipToUse = FindIpAddress();
            }
            return ipToUse;
        }
        
        public static IPAddress GetIPv4FromAdapter(NetworkInterface adapter)
        {
            if (adapter == null)
            {
                // A null adapter means the first interface the system lists; the result is null
                // when the chosen adapter has no IPv4 address.
                adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault();
            }
            return adapter.GetIPProperties().UnicastAddresses.Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork).Select(addr => addr.Address).FirstOrDefault();
        }
        
        public static IPAddress GetIPv4FromAdapter(string adapterId)
        {
            return GetIPv4FromAdapter(NetworkInterface.GetAllNetworkInterfaces().Where(ni => Equals(ni.Id, adapterId)).FirstOrDefault());
        }

        public static void Log(string text, bool debug=false)
        {
            // Debug messages are dropped entirely, never written.
            if (debug) return;
            // Write to log file.
            int repetitions = 0;
            string logPath = GetSettingsPath(ClientName + "Launcher.log");
            if (!File.Exists(logPath)){File.CreateText(logPath).Close();}
            // Each line is prefixed with the entry assembly name and a millisecond timestamp, so
            // lines from different programs sharing the file can be told apart.
            string calledBy = Assembly.GetEntryAssembly().GetName().Name;
            DateTime now = DateTime.Now;
            byte[] msg = Encoding.UTF8.GetBytes($"{calledBy} - {now:yyyy-MM-dd HH:mm:ss.fff}: {text}\n");
            // When another writer holds the file, the write is retried up to 20 times with 50 ms
            // pauses, about one second, after which the message is lost; other exceptions
            // propagate.
            while (repetitions < 20)
            {
                try
                {
                    using (FileStream logWriter = File.OpenWrite(logPath))
                    {
                        // OpenWrite does not truncate, so seeking to the end makes this an append.
                        logWriter.Seek(0, SeekOrigin.End);
                        logWriter.Write(msg, 0, msg.Length);
                    }
                    break;
                }
                catch (IOException)
                {
                    repetitions++;
                    Thread.Sleep(50);
                }
            }
        }

        public static string GetAssemblyPath() => Assembly.GetEntryAssembly().Location;
        public static string GetAssemblyPath(string path) => Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), path);
    }
}
