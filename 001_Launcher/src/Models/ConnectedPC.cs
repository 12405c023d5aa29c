/*
 * Models one discovered machine for data binding, and every property setter raises PropertyChanged
 * with that property's own name. Liveness is tracked by a counter: setting Status to Online resets
 * it, and each read of ShouldSetOffline increments it. A poller that reads ShouldSetOffline once
 * per cycle therefore sees remote machines go stale after enough silent cycles. Identity rests on
 * ServiceId, which both Equals and GetHashCode use. GetPCFromClient resolves client settings to an
 * entry in the discovery list, matching by service first and by IP address second.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Launcher.Connection;
using System.Linq;

namespace Launcher.Models
{
    public class ConnectedPC : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Number of ShouldSetOffline reads allowed without an Online status before it reports
        /// true.
        /// </summary>
        private static readonly int CyclesThreshold = 5;

        private Guid serviceId;
        private string machineName;
        private IPEndPoint displayIp;
        private IPEndPoint connectionIP;
        private ConnectionStatus status;
        private ObservableCollection<MonitorInfo> monitors;
        private int cyclesSinceLastResponse;
        private bool isLocal;

        public Guid ServiceId { get => serviceId; set { serviceId = value; OnPropertyChanged(); } }
        public string MachineName { get => machineName; set { machineName = value; OnPropertyChanged(); } }
        public IPEndPoint DisplayIP { get => displayIp; set { displayIp = value; OnPropertyChanged(); } }
        public IPEndPoint ConnectionIP { get => connectionIP; set { connectionIP = value; OnPropertyChanged(); } }

        public ConnectionStatus Status
        {
            get => status;
            set
            {
                status = value;
                if (status == ConnectionStatus.Online)
                    cyclesSinceLastResponse = 0;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<MonitorInfo> Monitors { get => monitors; set { monitors = value; OnPropertyChanged(); } }

        public bool ShouldSetOffline
        {
            get
            {
                // Reading this property changes state. Each read counts one cycle, so after the
                // last Online status the sixth read returns true (6 > 5), unless the PC is local.
                cyclesSinceLastResponse++;
                return cyclesSinceLastResponse > CyclesThreshold && !IsLocal;
            }
        }

        public bool IsLocal { get => isLocal; set { isLocal = value; OnPropertyChanged(); } }

        public ConnectedPC(IPEndPoint displayIp, IPEndPoint connectionIp)
        {
            // Guid.Empty marks a PC with no known service, and all such PCs compare equal to one
            // another.
            ServiceId = Guid.Empty;
            DisplayIP = displayIp;
            ConnectionIP = connectionIp;
            Status = ConnectionStatus.Online;
        }

        public ConnectedPC(IPEndPoint displayIp, IPEndPoint connectionIp, Guid serviceId)
        {
            ServiceId = serviceId;
            DisplayIP = displayIp;
            ConnectionIP = connectionIp;
            Status = ConnectionStatus.Online;
        }

        public override bool Equals(object obj)
        {
            // Two PCs are equal when they are the same instance or their service ids match,
            // whatever their addresses are.
            return obj is ConnectedPC pc && (base.Equals(obj) || Equals(ServiceId, pc.ServiceId));
        }

        public override int GetHashCode()
        {
            int hashCode = -419837636;
            // Only ServiceId feeds the hash, in line with Equals, so equal PCs produce equal hash
            // codes.
            hashCode = hashCode + EqualityComparer<Guid>.Default.GetHashCode(ServiceId);
            return hashCode;
        }

        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Attempt to find a PC that the ClientInstanceSettings is pointing to.
        /// </summary>
        /// <param name="client"></param>
        /// <returns>The matching PC, or null if none is found.</returns>
        public static ConnectedPC GetPCFromClient(ClientInstanceSettings client)
        {
            if (client == null)
                return null;

            // A service id match wins; the IP address is only checked when no PC carries the
            // client's selected service.
            var selectedPC = IPDiscovery.Singleton.ConnectedPCs.FirstOrDefault(pc => Equals(pc.ServiceId, client.SelectedService));
            if (selectedPC != null)
                return selectedPC;
            // An IpAddress string that cannot be parsed skips the address lookup and yields null.
            if (IPAddress.TryParse(client.IpAddress, out var selectedIp))
                return IPDiscovery.Singleton.ConnectedPCs.FirstOrDefault(pc => Equals(pc.ConnectionIP.Address, selectedIp));

            return null;
        }


    }
}
