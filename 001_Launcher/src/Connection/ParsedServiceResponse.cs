/*
 * Holds one service reply as ParseServiceResponse decodes it: id, address, machine name and
 * monitors.
 */
using Launcher.Models;
using System;
using System.Net;

namespace Launcher.Connection
{
    public class ParsedServiceResponse
    {
        public Guid ServiceId { get; set; }
        public IPAddress Ip { get; set; }
        public string MachineName { get; set; }
        public MonitorInfo[] Monitors { get; set; }
    }
}
