/*
 * Runs a headless network service. Init reads the selected network adapter and a persistent
 * service GUID from the current user's registry, binds one broadcast-enabled UDP socket, and
 * starts two background loops. The UDP loop answers discovery pings with a semicolon-separated
 * status string, switches adapters or shows monitor IDs, and remembers the last sender in
 * connectedIp. The TCP loop reads one length-prefixed command per connection and starts, stops or
 * configures client processes. Started clients are kept in a shared list; when one exits,
 * OnClientExited removes it and reports its instance number and a fresh status string to
 * connectedIp.
 */
using Launcher.Connection;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Models;
using System.Windows.Forms;

namespace LauncherService
{
    public static class DiscoveryService
    {
        /// <summary>
        /// Adding, removing and the stop loop all lock this list, because Exited handlers run on a
        /// different thread from the TCP loop.
        /// </summary>
        private static List<Process> processes = new List<Process>();

        // used as the cache in the ListenForPings method whenever the message is a Ping
        private static volatile string selectedNic = null;

        /// <summary>
        /// Relative to HKEY_CURRENT_USER; OpenKey creates each backslash-separated level that is
        /// missing.
        /// </summary>
        private static readonly string RegistryPath = @"Software\obtaVio\moreViz";

        /// <summary>
        /// Printed by ParseArgs before it exits with code 2 on an unknown argument.
        /// </summary>
        private static readonly string helpText = @"Available arguments:
  -n, --nic <ip>:
      Which network adapter to use for the IP to display in the launcher's IP list.
      <ip> should be the IP address that the adapter uses. Only the octaves in the mask
      will be used.
      Omitting <ip> will list available adapters (in the console) and exit
  -r, --reset-nic: Use the default (global) network adapter
";

        private static Task pingListener;
        /// <summary>
        /// Bound once in Init and shared by the receive loop and ReplyPing, so replies leave from
        /// the port the pings arrived on.
        /// </summary>
        private static UdpClient udpClient;

        /// <summary>
        /// Each connection carries a 4-byte length header and then a body of that many bytes, whose
        /// first four bytes are a Command in BitConverter byte order. For example, header 12 with
        /// body [StartClient, 0, 1] starts instances 0 and 1. Connections are served one after
        /// another on this thread, and each is closed after one message.
        /// </summary>
        private static void ListenForCommands()
        {
            var listener = new TcpListener(IPAddress.Any, Ports.TcpPort);
            listener.Server.ReceiveBufferSize = Ports.TcpBufferSize;
            listener.Start();

            while (true)
            {
                Console.WriteLine("Listening for TCP commands...");
                // Blocks until a peer connects; while one connection is being read, later peers
                // wait in the listen backlog.
                var client = listener.AcceptTcpClient();
                try
                {
                    var stream = client.GetStream();
                    var header = new Header();
                    // Read may return fewer bytes than requested, so Offset accumulates. A 0
                    // return means the peer closed, which leaves the header incomplete and the
                    // message dropped.
                    while (!header.IsComplete())
                    {
                        var count = stream.Read(header.Buffer, header.Offset, header.Capacity - header.Offset);
                        if (count == 0)
                        {
                            Utils.Log("Count returned 0");
                            break;
                        }
                        header.Offset += count;
                    }

                    var messageBuffer = default(PacketBody);
                    // A body under four bytes can't hold a command. This check also rejects
                    // negative lengths before PacketBody would throw on them.
                    if (header.IsComplete() && header.GetBufferSize() < sizeof(int))
                    {
                        Utils.Log($"Invalid message size {header.GetBufferSize()}");
                    }
                    else if (header.IsComplete())
                    {
                        messageBuffer = new PacketBody(header.GetBufferSize());
                        while (!messageBuffer.IsComplete())
                        {
                            // MaxReadSize can grow Buffer, so it runs before Buffer is read.
                            var maxReadSize = messageBuffer.MaxReadSize();
                            var count = stream.Read(messageBuffer.Buffer, messageBuffer.Offset, maxReadSize);
                            if (count == 0)
                            {
                                Utils.Log("Buffer data returned 0");
                                break;
                            }
                            messageBuffer.Offset += count;
                        }

                        if (messageBuffer.IsComplete())
                        {
                            // Values that match no case below fall through the switch and do
                            // nothing.
                            var command = (Command)BitConverter.ToInt32(messageBuffer.Buffer, 0);
                            var ip = (IPEndPoint)client.Client.RemoteEndPoint;
                            Utils.Log($"Received {command} command from {ip.Address}");

                            // Once the body is complete, Buffer is exactly the declared size, so
                            // data is everything after the command.
                            var data = messageBuffer.Buffer.Skip(4).ToArray();
                            switch (command)
                            {
                                case Command.StartClient:
                                    StartClients(data, data.Length);
                                    break;
                                case Command.StopClient:
                                    StopClients();
                                    break;
                                case Command.SaveSettings:
                                    // JSON errors are rethrown by SaveSettings, and the
                                    // IOException/SocketException filter below does not catch
                                    // them.
                                    SaveSettings(data, data.Length);
                                    break;
                                case Command.LoadSettings:
                                    LoadSettings();
                                    break;
                                case Command.ShowMonitorId:
                                    ShowMonitorId();
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                    // A peer that resets the connection mid-read ends only this connection.
                    Utils.Log($"Reading a command failed: {e.Message}");
                }
                finally
                {
                    // Runs on every path, so each connection is closed after its single message.
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Each datagram must start with a 4-byte Command; shorter ones are ignored after the
        /// sender has been recorded.
        /// </summary>
        private static void ListenForPings()
        {
            while (true)
            {
                Console.WriteLine("Listening for pings...");

                IPEndPoint remoteEndPoint;
                byte[] buffer;
                try
                {
                    remoteEndPoint = new IPEndPoint(IPAddress.Any, Ports.UdpCommandPort);
                    buffer = udpClient.Receive(ref remoteEndPoint);
                }
                catch (SocketException)
                {
                    continue; // don't really care if we got an error here
                }
                // Every datagram sets this, even a short one or one with an unknown command.
                // OnClientExited later connects over TCP to this sender's address and UDP source
                // port.
                connectedIp = remoteEndPoint;
                if (buffer.Length < 4)
                    continue;

                switch ((Command)BitConverter.ToInt32(buffer, 0))
                {
                    case Command.Discovery:
                        ReplyPing(buffer, remoteEndPoint);
                        break;
                    case Command.ChangeNIC:
                        ChangeNic(buffer);
                        break;
                    case Command.ShowMonitorId:
                        ShowMonitorId();
                        break;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// Starts the client executable from ..\Client beside this assembly. The process is not
        /// added to processes, so StopClients leaves it running; it disposes itself when it exits.
        /// </summary>
        private static void ShowMonitorId()
        {
            var parameters = " -showDisplays 10000";
            var file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\Client\moreViz.exe");
            try
            {
                Utils.Log("Starting moreViz with parameters: " + file + " " + parameters);
                var startInfo = new ProcessStartInfo
                {
                    FileName = file,
                    Arguments = parameters
                };
                // InstanceNumber is never set here, and OnClientExited is not attached, so no
                // ClientClosed message is sent for this process.
                Process process = new ClientProcess();
                process.StartInfo = startInfo;
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) => process.Dispose();
                process.Start();
            }
            catch(Exception e)
            {
                Utils.Log($"Couldn't launch MoreViz command for Enumeration in {Path.GetFullPath(file)} :\n{e.Message}");
            }
        }

        /// <summary>
        /// Expects the 4-byte command followed by raw address bytes; for example, 8 bytes carry an
        /// IPv4 address such as 10.0.0.5.
        /// </summary>
        private static void ChangeNic(byte[] data)
        {
            if (data.Length < 8) //command + (dword)data
                return;

            var newData = new byte[data.Length - sizeof(int)];
            Array.Copy(data, sizeof(int), newData, 0, newData.Length);
            var ipAddress = new IPAddress(newData);
            Console.WriteLine($"Received command to change NIC to {ipAddress}");
            UpdateNic(ipAddress);
        }

        private static void ReplyPing(byte[] data, IPEndPoint sender)
        {
            Console.WriteLine($"Replying to ping from {sender}");

            var buffer = CreatePingResponse();

            udpClient.Send(buffer, buffer.Length, sender);
        }

        private static byte[] CreatePingResponse()
        {
            var ipAddress = Utils.FindIpAddress(selectedNic);
            var monitorCount = Monitors.MonitorInfos.Length;
            var resolutions = Monitors.MonitorInfos.Select(info => $"{info.Width}x{info.Height}").ToArray();
            var message = $"{ipAddress};{serviceId};{Environment.MachineName};{monitorCount};" + string.Join(";", resolutions);
            return Encoding.ASCII.GetBytes(message);
        }

        private static void LoadSettings()
        {

        }

        /// <summary>
        /// The body is UTF-8 JSON for an array of ClientInstanceSettings, and each element persists
        /// itself through Save.
        /// </summary>
        private static void SaveSettings(byte[] data, int length)
        {
            var json = Encoding.UTF8.GetString(data, 0, length);
            ClientInstanceSettings[] settings;
            try
            {
                settings = JsonConvert.DeserializeObject<ClientInstanceSettings[]>(json);
            }
            catch
            {
                Utils.Log("Couldn't deserialize settings.");
                Utils.Log(json);
                throw;
            }
            Utils.Log($"Saving {settings.Length} instance settings");
            Utils.Log(json, true);

            foreach (var instanceSetting in settings)
            {
                instanceSetting.Save();
                Utils.Log($"Saved settings for instance #{instanceSetting.Index} in {Utils.GetIniPath(instanceSetting.Index)}");
            }
        }

        /// <summary>
        /// Holds the lock for the whole loop, so Exited handlers that fire meanwhile wait. Each
        /// client can take up to 5 seconds to close before it is killed.
        /// </summary>
        private static void StopClients()
        {
            Utils.Log("Going on a client genocide");
            lock (processes)
            {
                foreach (var process in processes)
                {
                    // One that exited on its own is reported by OnClientExited once the lock is free.
                    if (process.HasExited)
                        continue;
                    Utils.Log("Process with name: " + process.ProcessName + " ended");
                    // Unsubscribing first means a deliberately stopped client sends no
                    // ClientClosed message.
                    process.Exited -= OnClientExited;
                    process.CloseMainWindow();
                    // A client without a main window, or one that ignores the request, is killed.
                    if (!process.WaitForExit(5000))
                        process.Kill();
                }
                // Also drops entries that exited on their own; their later Remove in
                // OnClientExited finds nothing.
                processes.Clear();
            }
            Utils.Log("Finished killing clients.");
        }

        /// <summary>
        /// data is a run of 4-byte instance indices; for example, length 12 holds three and starts
        /// three clients. Running clients are stopped first, so each call replaces the whole set.
        /// </summary>
        private static void StartClients(byte[] data, int length)
        {
            StopClients();

            processes.Capacity = length / sizeof(int);
            Utils.Log($"Starting {processes.Capacity} clients");
            for (var i = 0; i < length; i += sizeof(int))
            {
                var instanceIndex = BitConverter.ToInt32(data, i);
                var morevizPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\Client\moreViz.exe");
                var iniPath = Utils.GetIniPath(instanceIndex);
                // Each instance gets the ini path built from its index by Utils.GetIniPath; -n and
                // -m are passed through unchanged.
                var parameters = $"-i \"{iniPath}\" -n -m";
                try
                {
                    Utils.Log("Starting moreViz with parameters: " + morevizPath + " " + parameters);
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = morevizPath,
                        Arguments = parameters
                    };
                    var process = new ClientProcess
                    {
                        StartInfo = startInfo,
                        InstanceNumber = instanceIndex
                    };
                    process.EnableRaisingEvents = true;
                    // EnableRaisingEvents and the handler are set before Start so that an early
                    // exit still raises Exited.
                    process.Exited += OnClientExited;

                    process.Start();
                    lock (processes)
                        processes.Add(process);

                    Thread.Sleep(100); //Some external process (Probably NVIDIA MOSAIC) is failing when multiple Clients are started at the same time.
                }
                catch (Exception e)
                {
                    Utils.Log($"Couldn't start moreViz in {Path.GetFullPath(morevizPath)} with ini file {iniPath}:\n{e.Message}");
                }
            }
        }

        /// <summary>
        /// The cast holds because only ClientProcess instances started by StartClients subscribe
        /// here. The reply is the 4-byte ClientClosed command, then the instance number, ';' and a
        /// status string built as for a ping reply.
        /// </summary>
        private static void OnClientExited(object sender, EventArgs e)
        {
            var clientProcess = (ClientProcess)sender;
            lock (processes)
                processes.Remove(clientProcess);

            // Copied once, because the ping loop can replace connectedIp while this handler runs.
            var endPoint = connectedIp;
            if (endPoint == null)
                return;

            // SendTimeout limits only the writes; Connect waits as long as the socket's own
            // connect timeout allows.
            using (var client = new TcpClient { SendTimeout = 200 })
            {
                try
                {
                    client.Connect(endPoint);
                }
                catch (SocketException)
                {
                    Utils.Log($"Couldn't connect to {endPoint.Address} to tell it that a client is closed");
                    return;
                }

                try
                {
                    var command = BitConverter.GetBytes((int)Command.ClientClosed);
                    client.GetStream().Write(command, 0, command.Length);
                    var payload = BitConverter.GetBytes(clientProcess.InstanceNumber)
                        .Concat(Encoding.ASCII.GetBytes(";"))
                        .Concat(CreatePingResponse())
                        .ToArray();
                    client.GetStream().Write(payload, 0, payload.Length);
                }
                catch (Exception ex)
                {
                    Utils.Log("Could not send data to connected client.\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Options are handled in order. SelectNic may advance i past the value it consumes, and
        /// the process exits with code 2 at the first unrecognized argument.
        /// </summary>
        private static void ParseArgs(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg.Equals("-n", StringComparison.Ordinal)
                   || arg.Equals("--nic", StringComparison.Ordinal))
                {
                    SelectNic(args, ref i);
                }
                else if (arg.Equals("-r", StringComparison.Ordinal)
                        || arg.Equals("--reset-nic", StringComparison.Ordinal))
                {
                    ResetNic();
                }
                else
                {
                    Console.WriteLine($"Argument {args[i]} not recognized");
                    Console.WriteLine(helpText);
                    Environment.Exit(2);
                }
            }
        }

        /// <summary>
        /// Clears the in-memory choice and deletes the stored value; passing false to DeleteValue
        /// means a missing value raises no exception.
        /// </summary>
        private static void ResetNic()
        {
            selectedNic = null;
            using (var key = OpenKey(RegistryPath))
            {
                key.DeleteValue(Utils.SelectedNicRegistryName, false);
            }
        }

        /// <summary>
        /// With no value, or when the next argument starts with "-", the method lists the first
        /// IPv4 address of each adapter that is up and exits with code 0. Otherwise it consumes the
        /// value, and on no match it only reports the problem.
        /// </summary>
        private static void SelectNic(string[] args, ref int i)
        {
            if (i + 1 >= args.Length || args[i + 1].StartsWith("-"))
            {
                Console.WriteLine("Available network adapters:");
                foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        var address = adapter.GetIPProperties().UnicastAddresses.FirstOrDefault(info => info.Address.AddressFamily == AddressFamily.InterNetwork);
                        if (address != null)
                            Console.WriteLine($"{adapter.Name}: {address.Address}");
                    }
                }
                Environment.Exit(0); // Exit normally
            }
            ++i;
            if (UpdateNic(args[i]))
                return;
            Console.WriteLine("None of the available adapters match the given IP. Please use -n without a value to see a list of available adapters. This PC will use the global IP logic.");
            Utils.Log("None of the available adapters match the given IP. Please use -n without a value to see a list of available adapters. This PC will use the global IP logic.");
        }

        private static bool UpdateNic(string ip) => UpdateNic(IPAddress.Parse(ip));
        private static bool UpdateNic(IPAddress ip)
        {
            var ipBytes = ip.GetAddressBytes();
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                var adapterUnicast = adapter.GetIPProperties().UnicastAddresses.FirstOrDefault(info => info.Address.AddressFamily == AddressFamily.InterNetwork);
                if (adapterUnicast == null)
                    continue;

                var mask = adapterUnicast.IPv4Mask.GetAddressBytes();
                var addr = adapterUnicast.Address.GetAddressBytes();
                bool found = true;
                for (var j = 0; j < addr.Length; ++j)
                {
                    if ((addr[j] & mask[j]) != (ipBytes[j] & mask[j]))
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                {
                    var message = $"Selected {adapter.Name} ({adapter.Id})";
                    Console.WriteLine(message);
                    Utils.Log(message);
                    selectedNic = adapter.Id;
                    using (var key = OpenKey(RegistryPath))
                    {
                        key.SetValue(Utils.SelectedNicRegistryName, adapter.Id);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens or creates each section under HKEY_CURRENT_USER with write access and closes each
        /// intermediate key as it goes. The caller owns the returned key.
        /// </summary>
        private static RegistryKey OpenKey(string path)
        {
            var registryKey = Registry.CurrentUser;
            foreach (var section in path.Split('\\'))
            {
                var parentKey = registryKey;
                registryKey = registryKey.CreateSubKey(section, true);
                if (parentKey != Registry.CurrentUser)
                    parentKey.Close();
            }
            return registryKey;
        }

        /// <summary>
        /// Loaded from the registry, or generated on first run, so it stays the same across
        /// restarts and is sent in every status string.
        /// </summary>
        private static Guid serviceId;

        private static Task commandListener;

        /// <summary>
        /// Null until the first datagram arrives; while it is null, OnClientExited sends nothing.
        /// </summary>
        private static IPEndPoint connectedIp;

        /// <summary>
        /// ParseArgs runs first because it may exit the process or write the adapter choice to the
        /// registry, which the read below then picks up. The UDP socket is bound before the loops
        /// start because ListenForPings uses it at once.
        /// </summary>
        public static void Init(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += GlobalUnhandledExceptionHandler;
            Application.ThreadException += GlobalThreadExceptionHandler;

            ParseArgs(args);

            var registry = OpenKey(RegistryPath);
            selectedNic = (string)registry.GetValue(Utils.SelectedNicRegistryName);
            // A missing value reads as "", which fails TryParse and so causes a new GUID to be
            // generated and stored.
            if (!Guid.TryParse((string)registry.GetValue(Utils.ServiceId, ""), out serviceId))
            {
                serviceId = Guid.NewGuid();
                registry.SetValue(Utils.ServiceId, serviceId.ToString());
            }



            udpClient = new UdpClient { EnableBroadcast = true };
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, Ports.UdpCommandPort));


            commandListener = Task.Run(ListenForCommands);
            FailFastException.FailFastOnException(commandListener);
            pingListener = Task.Run(ListenForPings);
            FailFastException.FailFastOnException(pingListener);
        }

        /// <summary>
        /// Logs alongside the handler installed by App, so one unhandled exception is logged by
        /// both.
        /// </summary>
        static void GlobalUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Utils.Log(ex.Message + "\n" + ex.StackTrace);
        }
        static void GlobalThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            Utils.Log(ex.Message + "\n" + ex.StackTrace);
        }
    }
}
