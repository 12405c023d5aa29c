using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Launcher.Models;

namespace Launcher.Connection
{
    /// <summary>
    /// Broadcasts UDP commands from a socket bound to the response port, so that the services
    /// answer to that port.
    /// </summary>
    public abstract class PingerBase
    {
        private readonly int udpCommandPort;
        protected UdpClient UdpClient;

        protected PingerBase() : this(Ports.UdpCommandPort, Ports.UdpResponsePort, 100)
        {
        }

        protected PingerBase(int udpCommandPort, int udpResponsePort, int receiveTimeoutMs)
        {
            this.udpCommandPort = udpCommandPort;
            UdpClient = new UdpClient { EnableBroadcast = true };
            UdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            UdpClient.Client.Bind(new IPEndPoint(IPAddress.Any, udpResponsePort));
            UdpClient.Client.ReceiveTimeout = receiveTimeoutMs;
        }

        /// <summary>Sends the message to every interface, then gathers the replies off the UI thread.</summary>
        public async Task PingWithResponse(byte[] message)
        {
            PingOnly(message);
            await Task.Run(ListenForResponses);
        }

        public void PingOnly(byte[] message)
        {
            Utils.UdpSendToAllInterfaces(message, udpCommandPort, ref UdpClient);
        }

        protected abstract void ListenForResponses();
    }
}
