using System;
using System.Linq;
using System.Net;
using System.Text;
using Launcher.Connection;
using Launcher.Models;
using Launcher.Models.Events;
using Xunit;

namespace Security.Tests
{
    public class LauncherConnectionTests
    {
        [Fact]
        public void ClientClosedByAServiceRaisesClientsStopped()
        {
            Guid serviceId = Guid.NewGuid();
            var pc = new ConnectedPC(new IPEndPoint(IPAddress.Loopback, Ports.TcpPort), new IPEndPoint(IPAddress.Loopback, Ports.TcpPort), serviceId);
            IPDiscovery.Singleton.ConnectedPCs.Add(pc);
            // What DiscoveryService.OnClientExited sends: the instance, ';', then its ping reply.
            byte[] payload = BitConverter.GetBytes(3)
                .Concat(Encoding.ASCII.GetBytes($";10.0.0.7;{serviceId};RENDER-PC;1;1920x1080"))
                .ToArray();
            ClientStoppedEventArgs stopped = null;
            EventHandler<ClientStoppedEventArgs> handler = (sender, e) => stopped = e;

            TcpConnection.ClientsStopped += handler;
            TcpConnection.OnClientClosed(payload, payload.Length, new IPEndPoint(IPAddress.Loopback, 50000));
            TcpConnection.ClientsStopped -= handler;
            IPDiscovery.Singleton.ConnectedPCs.Remove(pc);

            Assert.NotNull(stopped);
            Assert.Equal(3, stopped.Instance);
            Assert.Equal(serviceId, stopped.ServiceId);
            Assert.Equal("10.0.0.7", stopped.IP);
        }

        [Theory]
        [InlineData("10.0.0.7;35f5e650-9eab-4f3f-9de7-4038521f5fe8;RENDER-PC;3;3440x1440;1920x1080")]
        [InlineData("10.0.0.700;35f5e650-9eab-4f3f-9de7-4038521f5fe8;RENDER-PC;1;1920x1080")]
        public void ServiceReplyWithMissingMonitorsOrBadIPIsRefused(string reply)
        {
            Assert.Null(ConnectionUtils.ParseServiceResponse(reply));
        }
    }
}
