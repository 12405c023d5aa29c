// Stand-in for the moreViz render client. It renders nothing: its window lists its arguments and
// the text of the ini file given with -i. It closes with its window, or after N ms when started
// with -showDisplays N, and answers the UDP text "talsalioPingPacket" on port 9200 with its port
// (the ini's ServerPort, or else 8700) in bytes 2-3 and its IPv4 address in bytes 4-7.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Launcher.Libs;
using Launcher.Models;

namespace MoreViz
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string iniPath = null;
            int closeAfterMs = 0;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-i") iniPath = args[i + 1];
                if (args[i] == "-showDisplays") int.TryParse(args[i + 1], out closeAfterMs);
            }

            var text = new StringBuilder("moreViz stand-in\r\n\r\nArguments:\r\n" + string.Join("\r\n", args) + "\r\n");
            int port = 8700;
            if (iniPath != null && File.Exists(iniPath))
            {
                text.Append("\r\n" + iniPath + ":\r\n" + File.ReadAllText(iniPath));
                if (int.TryParse(new IniFile(iniPath, Utils.ClientName).Read("ServerPort"), out int iniPort)) port = iniPort;
            }

            new Thread(() => AnswerPings(port)) { IsBackground = true }.Start();

            var form = new Form { Text = "moreViz", Width = 640, Height = 480 };
            form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text.ToString() });
            if (closeAfterMs > 0)
            {
                var timer = new System.Windows.Forms.Timer { Interval = closeAfterMs };
                timer.Tick += (s, e) => form.Close();
                timer.Start();
            }
            Application.Run(form);
        }

        private static void AnswerPings(int port)
        {
            var udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, Ports.ClientCommandPort));
            while (true)
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                if (Encoding.ASCII.GetString(udp.Receive(ref sender)) != "talsalioPingPacket") continue;
                byte[] reply = new byte[8];
                BitConverter.GetBytes((ushort)port).CopyTo(reply, 2);
                Utils.FindIpAddress().MapToIPv4().GetAddressBytes().CopyTo(reply, 4);
                udp.Send(reply, reply.Length, sender);
            }
        }
    }
}
