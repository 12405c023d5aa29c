/*
 * Carries the old and new output mode numbers, an index and the client settings concerned.
 */
namespace Launcher.Models
{
    public class MasterOutputModeChangedEventArgs
    {
        public int NewMode { get; set; }
        public int OldMode { get; set; }
        public int Index { get; set; }
        public ClientInstanceSettings Settings { get; set; }
    }
}
