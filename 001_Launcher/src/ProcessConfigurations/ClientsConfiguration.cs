using System.Linq;
using Launcher.Connection;

namespace Launcher.ProcessConfigurations
{
    /// <summary>
    /// The moreViz clients of every instance, started on this PC or through the services. It
    /// counts as running until the last client has stopped.
    /// </summary>
    public class ClientsConfiguration : ProcessConfiguration
    {
        public ClientsConfiguration()
        {
            TcpConnection.ClientsStopped += (sender, e) => IsRunning = TcpConnection.RunningClients.Values.Any(instances => instances.Count > 0);
        }

        public override void ToggleApplication()
        {
            if (IsRunning)
            {
                TcpConnection.KillAllClients();
                IsRunning = false;
            }
            else
            {
                IsRunning = TcpConnection.StartClients();
            }
        }
    }
}
