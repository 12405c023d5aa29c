/*
 * Maps a stored IP address string to the matching discovered PC for display, and a selected PC
 * back to its address string; "Auto", null and a PC without a connection address map to null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Launcher.Models;

namespace Launcher.Converters
{
    public class ConnectedPCToIPConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ip = (string)value;
            if (ip != null && !ip.Equals("Auto"))
            {
                var endpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ip), Ports.TcpPort);
                // The endpoint carries the TCP port because IPEndPoint equality compares both
                // address and port; the ordering puts Offline entries first, so when several PCs
                // match an offline one is returned. A malformed string makes IPAddress.Parse
                // throw.
                var match = Connection.IPDiscovery.Singleton.ConnectedPCs.Where(pc => Equals(pc.ConnectionIP, endpoint)).OrderBy(pc => pc.Status == ConnectionStatus.Offline ? -1 : 1).FirstOrDefault();
                return match;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var pc = (ConnectedPC)value;
            if (pc.ConnectionIP == null) return null;
            return pc.ConnectionIP.Address.ToString();
        }
    }
}
