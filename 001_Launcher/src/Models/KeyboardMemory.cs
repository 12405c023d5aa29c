using System.Linq;
using System.Windows.Input;

namespace Launcher.Models
{
    /// <summary>
    /// The clients' hotkeys, kept in the client registry value HotKeys as five virtual-key codes
    /// separated by ';'. They are read on first use; a missing value gives Key.None.
    /// </summary>
    public static class KeyboardMemory
    {
        public static Key ControlPanel { get; set; }
        public static Key NextField { get; set; }
        public static Key PrevField { get; set; }
        public static Key IncreaseValue { get; set; }
        public static Key DecreaseValue { get; set; }

        static KeyboardMemory()
        {
            string[] codes = ((string)TalsalioRegistry.OpenClientRegistry().GetValue(TalsalioRegistry.HotKeys, "")).Split(';');
            Key Read(int i) => i < codes.Length && int.TryParse(codes[i], out int code) ? KeyInterop.KeyFromVirtualKey(code) : Key.None;
            ControlPanel = Read(0);
            NextField = Read(1);
            PrevField = Read(2);
            IncreaseValue = Read(3);
            DecreaseValue = Read(4);
        }

        public static void SaveHotkeys()
        {
            Key[] keys = { ControlPanel, NextField, PrevField, IncreaseValue, DecreaseValue };
            TalsalioRegistry.OpenClientRegistry().SetValue(TalsalioRegistry.HotKeys, string.Join(";", keys.Select(KeyInterop.VirtualKeyFromKey)));
        }
    }
}
