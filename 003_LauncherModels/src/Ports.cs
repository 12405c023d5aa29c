/*
 * Fixed port numbers and buffer size for the launcher's networking; the TCP and UDP pairs share
 * the same numbers.
 */
namespace Launcher.Models
{
    /// <summary>
    /// The ports used for TCP and UDP discovery
    /// </summary>
    public static class Ports
    {
        public static readonly int TcpPort = 22455;
        public static readonly int TcpResponsePort = 22456;
        public static readonly int UdpCommandPort = 22455;
        public static readonly int UdpResponsePort = 22456;
        /// <summary>
        /// Also the fallback for LauncherSettings.CollaboPort when none is stored.
        /// </summary>
        public static readonly int CollaboSendingPort = 22029;
        public static readonly int CollaboReceivingPort = 22030;
        
        public static readonly int ClientCommandPort = 9200;

        public static readonly int TcpBufferSize = 65535;
    }
}
