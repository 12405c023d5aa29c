using Launcher.Models;

namespace Launcher.ProcessConfigurations
{
    /// <summary>SteamVR, started from the path in the launcher settings.</summary>
    public class SteamVRConfiguration : ProcessConfiguration
    {
        public override string Filename => CustomLauncherSettings.Singleton.SteamVRPath;
    }
}
