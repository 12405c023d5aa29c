/*
 * Extends LauncherSettings with one shared instance, created in the static constructor. It adds
 * custom process entries stored in a JSON file and two flags stored in the registry.
 */
using System.Collections.Generic;
using System.IO;

using Launcher;
using Launcher.ProcessConfigurations;

using Obtavio.Licensing;

using Newtonsoft.Json;

namespace Launcher.Models
{
    internal class CustomLauncherSettings : LauncherSettings
    {
        public static new CustomLauncherSettings Singleton { get; private set; }

        static CustomLauncherSettings()
        {
            Singleton = new CustomLauncherSettings();
        }

        public List<CustomProcessConfiguration> CustomProcesses
        {
            get => PreCheckJson<List<CustomProcessConfiguration>>(Utils.GetLauncherSettingsPath("CustomLaunchers.json"));
            set
            {
                var json = JsonConvert.SerializeObject(value, Formatting.Indented);
                // The file is overwritten in full before OnCustomProcessesChanged runs, so
                // anything it notifies reads the new content.
                File.WriteAllText(Utils.GetLauncherSettingsPath("CustomLaunchers.json"), json);
                OnCustomProcessesChanged();
            }
        }

        
        public bool NoServiceMode
        {
            // Only the exact stored value 1 counts as enabled.
            get => GetRegistryValue<int>(TalsalioRegistry.NoServiceMode, 0) == 1;
            set => SaveRegistryValue(TalsalioRegistry.NoServiceMode, value ? 1 : 0);
        }
        [JsonIgnore]
        public bool IsEducationalLicense { get; set; }

        [JsonIgnore]
        public bool IsResellerLicense { get; set; }

        public bool LocalOnly
        {
            // Defaults to 1, so a missing registry value means local-only is on; any nonzero value
            // counts as true.
            get => GetRegistryValue<int>(TalsalioRegistry.LocalOnly, 1) != 0;
            set => SaveRegistryValue(TalsalioRegistry.LocalOnly, value ? 1 : 0);
        }
    }
}
