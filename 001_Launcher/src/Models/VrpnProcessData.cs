/*
 * Plain holder for a process name, executable path and argument string.
 */
namespace Launcher.Models {
    internal class VrpnProcessData
    {
        public string Name { get; set; }
        public string Filename { get; set; }
        public string Arguments { get; set; }
    }
}
