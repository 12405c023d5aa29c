/*
 * Tests how the launcher's TcpConnection handles a ClientClosed notice from a service, first by
 * calling OnClientClosed directly and then by sending the notice over loopback to the running
 * listener. It also checks that ConnectionUtils.ParseServiceResponse refuses malformed service
 * replies. IPDiscovery.Singleton.ConnectedPCs and the ClientsStopped event are static and shared
 * by all tests, so each event test adds its PC and handler first and removes both afterwards.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Connection;
using Launcher.Models;
using Launcher.Models.Events;
using Xunit;

namespace Security.Tests
{
    public class LauncherConnectionTests
    {
        /// <summary>
        /// Opens a connection to a listener on this machine and resets it, retrying while the
        /// listener starts.
        /// </summary>
        private static async Task ResetConnection(int port)
        {
            // Connection attempts are retried every 100 ms for up to five seconds.
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (true)
            {
                try
                {
                    using (var peer = new TcpClient())
                    {
                        peer.Connect(IPAddress.Loopback, port);
                        // Lingering on with a zero timeout makes disposing the client reset the
                        // connection rather than close it gracefully.
                        peer.LingerState = new LingerOption(true, 0);
                        return;
                    }
                }
                catch (SocketException) when (DateTime.Now < deadline)
                {
                    await Task.Delay(100);
                }
            }
        }

        [Fact]
        public void ClientClosedByAServiceRaisesClientsStopped()
        {
            Guid serviceId = Guid.NewGuid();
            var pc = new ConnectedPC(new IPEndPoint(IPAddress.Loopback, Ports.TcpPort), new IPEndPoint(IPAddress.Loopback, Ports.TcpPort), serviceId);
            // The PC carries the same service id as the payload; it is added before the call and
            // taken out again after it.
            IPDiscovery.Singleton.ConnectedPCs.Add(pc);
            // What DiscoveryService.OnClientExited sends: the instance, ';', then its ping reply.
            byte[] payload = BitConverter.GetBytes(3)
                .Concat(Encoding.ASCII.GetBytes($";10.0.0.7;{serviceId};RENDER-PC;1;1920x1080"))
                .ToArray();
            ClientStoppedEventArgs stopped = null;
            EventHandler<ClientStoppedEventArgs> handler = (sender, e) => stopped = e;

            TcpConnection.ClientsStopped += handler;
            // The test asserts straight after this call, so it expects ClientsStopped to be raised
            // before OnClientClosed returns.
            TcpConnection.OnClientClosed(payload, payload.Length, new IPEndPoint(IPAddress.Loopback, 50000));
            TcpConnection.ClientsStopped -= handler;
            IPDiscovery.Singleton.ConnectedPCs.Remove(pc);

            Assert.NotNull(stopped);
            Assert.Equal(3, stopped.Instance);
            Assert.Equal(serviceId, stopped.ServiceId);
            Assert.Equal("10.0.0.7", stopped.IP);
        }

        [Fact]
        public async Task ClientClosedReachesTheListenerAfterAPeerResetsItsConnection()
        {
            Guid serviceId = Guid.NewGuid();
            var pc = new ConnectedPC(new IPEndPoint(IPAddress.Loopback, Ports.TcpPort), new IPEndPoint(IPAddress.Loopback, Ports.TcpPort), serviceId);
            IPDiscovery.Singleton.ConnectedPCs.Add(pc);
            var stopped = new ManualResetEventSlim();
            EventHandler<ClientStoppedEventArgs> handler = (sender, e) =>
            {
                // ClientsStopped is static and may be raised by other tests, so only this test's
                // service id sets the signal.
                if (e.ServiceId == serviceId)
                    stopped.Set();
            };
            TcpConnection.ClientsStopped += handler;

            TcpConnection.StartListener();
            ServiceFramingTests.EndProcessBeforeListenersAbort();
            // A peer connects to the response port and resets its connection first, so this test
            // checks that the listener still accepts the next connection after a reset.
            await ResetConnection(Ports.TcpResponsePort);
            // Sent as DiscoveryService.OnClientExited sends it: the command, then the payload.
            using (var service = new TcpClient())
            {
                service.Connect(IPAddress.Loopback, Ports.TcpResponsePort);
                // The command goes first as a four-byte int, and the payload follows on the same
                // stream.
                service.GetStream().Write(BitConverter.GetBytes((int)Command.ClientClosed), 0, sizeof(int));
                byte[] payload = BitConverter.GetBytes(1)
                    .Concat(Encoding.ASCII.GetBytes($";10.0.0.7;{serviceId};RENDER-PC;1;1920x1080"))
                    .ToArray();
                service.GetStream().Write(payload, 0, payload.Length);
            }
            // Waits at most five seconds for the handler to run on the listener's side.
            bool raised = stopped.Wait(TimeSpan.FromSeconds(5));
            TcpConnection.ClientsStopped -= handler;
            IPDiscovery.Singleton.ConnectedPCs.Remove(pc);

            Assert.True(raised);
        }

        /// <summary>
        /// The first reply gives a monitor count of 3 but lists only two resolutions; the second
        /// has an octet of 700, which is outside 0 to 255.
        /// </summary>
        [Theory]
        [InlineData("10.0.0.7;35f5e650-9eab-4f3f-9de7-4038521f5fe8;RENDER-PC;3;3440x1440;1920x1080")]
        [InlineData("10.0.0.700;35f5e650-9eab-4f3f-9de7-4038521f5fe8;RENDER-PC;1;1920x1080")]
        public void ServiceReplyWithMissingMonitorsOrBadIPIsRefused(string reply)
        {
            Assert.Null(ConnectionUtils.ParseServiceResponse(reply));
        }
    }
}
