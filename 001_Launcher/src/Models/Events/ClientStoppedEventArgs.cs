/*
 * Identifies a stopped client by service id, IP string and instance number.
 */
using System;

namespace Launcher.Models.Events
{
    public class ClientStoppedEventArgs : EventArgs
    {
        public Guid ServiceId { get; set; }
        public string IP { get; set; }
        public int Instance { get; set; }
    }
}
