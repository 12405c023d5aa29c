/*
 * Reports whether a process is currently running, as event data.
 */
using System;

namespace Launcher.Models
{
    public class ProcessRunningEventArgs : EventArgs
    {
        public bool IsRunning { get; set; }
    }
}
