/*
 * Payload types for settings events: a request to apply one clear color to all instances, and
 * notices that the master node, output mode, soft sync or frame lock changed. Only the first
 * derives from EventArgs; the rest are plain classes with settable properties.
 */
using Launcher.Models;
using System;
using System.Windows.Media;

namespace Launcher.Components.Settings
{
    public class ClearColorApplyToAllCalledArgs : EventArgs
    {
        /// <summary>
        /// Nullable, and the constructor stores null as given without checking it.
        /// </summary>
        public Color? ClearColor { get; set; }
        public bool UseCustomBackgroundColor { get; set; }

        public ClearColorApplyToAllCalledArgs(Color? clearColor,
                                              bool useCustomBackgroundColor)
        {
            ClearColor = clearColor;
            UseCustomBackgroundColor = useCustomBackgroundColor;
        }
    }

    public class MasterNodeChangedEventArgs
    {
        public int NewMasterIndex { get; set; }
    }

    public class UncheckedMasterNodeEventArgs
    {
        public ClientInstanceSettings UncheckedMaster { get; set; }
    }

    public class OutputModeChangedEventArgs
    {
        public int NewMode { get; set; }
    }

    public class SoftSyncChangedEventArgs
    {
        public bool SoftSync { get; set; }
    }

    public class FrameLockChangedEventArgs
    {
        public bool FrameLock { get; set; }
    }
}
