using System.Net;

namespace Launcher.Models
{
    /// <summary>Class that contains info about different hosted collaboration session.</summary>
    public class CollaboAddress
    {
        /// <summary>The IP address of the host.</summary>
        public IPAddress IP { get; set; }

        /// <summary>The port of the host.</summary>
        public int Port { get; set; }

        /// <summary>The name of the host.</summary>
        public string Name { get; set; }
    }
}
