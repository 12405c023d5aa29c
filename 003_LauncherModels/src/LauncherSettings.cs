/*
 * Exposes the launcher's persisted settings as properties, most of them read and written straight
 * through to values in the client registry key on each access. Nothing is cached, so two reads can
 * differ if the key changes in between. The generic helpers at the end open that key through
 * TalsalioRegistry on every call, cast stored values to the requested type, and store ints as
 * numbers and strings as text. A few properties add defaults or repair stored data when read, one
 * map is kept as a JSON file in the launcher folder, and changing the mode raises an event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Launcher.Models
{
    public class LauncherSettings
    {   
        public int? ClientLocation { get; set; }

        /// <summary>
        /// Shared instance used by other code such as TalsalioRegistry; because the registry-backed
        /// properties hold no state of their own, any instance reads and writes the same values.
        /// </summary>
        public static LauncherSettings Singleton { get; private set; } = new LauncherSettings();
        public int NumberOfInstances
        {
            get { return GetRegistryValue<int>(TalsalioRegistry.NumberOfInstances, 1); }
            set
            {
                // Counts below one are ignored and leave the stored value as it was; with no value
                // stored the getter returns 1.
                if (value < 1) { return; }
                SaveRegistryValue(TalsalioRegistry.NumberOfInstances, value);
            }
        }
        
        public int ConnectionType
        {
            get { return GetRegistryValue<int>(TalsalioRegistry.ConnectionType, 1); }
            set { SaveRegistryValue(TalsalioRegistry.ConnectionType, value); }
        }
        
        public bool CompositionMode
        {
            // Stored as an integer: any nonzero value reads as true, and the setter writes 1 or 0.
            get { return GetRegistryValue<int>(TalsalioRegistry.CompositionMode, 0) != 0; }
            set { SaveRegistryValue(TalsalioRegistry.CompositionMode, value ? 1 : 0); }
        }

        public int[] MoreVizPorts
        {
            get
            {
                // Six port slots map to the registry values Port0 through Port5; a missing value
                // reads as 0.
                int[] ports = new int[6];
                for (int i = 0; i < ports.Length; i++)
                {
                    ports[i] = GetRegistryValue<int>("Port" + i, 0);
                }
                // Only the first slot gets a fallback when unset; the other slots stay 0.
                if (ports[0] == 0) { ports[0] = 8700; }
                return ports;
            }

            set
            {
                // Only the slots present in the array are touched, so a shorter array leaves the
                // higher Port values as they were; a 0 entry deletes its value instead of storing
                // it.
                for (int i = 0; i < value.Length; i++)
                {
                    string key = "Port" + i;
                    if (value[i] != 0)
                    {
                        SaveRegistryValue(key, value[i]);
                    }
                    else
                    {
                        DeleteRegistryValue(key);
                    }
                }
            }
        }

        public string[] MoreVizIPs
        {
            get
            {
                string[] ips = new string[6];
                for (int i = 0; i < ips.Length; i++)
                {
                    // Each ServerN value holds an IPv4 address packed into an int by
                    // Utils.IPToInt; a missing value unpacks to 0.0.0.0.
                    ips[i] = Utils.IntToIP(GetRegistryValue<int>("Server" + i, 0));
                    //Check if IPMoreViz has been set in the previous version. If not set Default hardcoded value.
                }
                // Slot 0 prefers the IPMoreVizURL text when it is not blank, and only otherwise
                // falls back to the loopback address when its stored int was 0.
                if (!string.IsNullOrWhiteSpace(Singleton.IPMoreVizURL))
                {
                    ips[0] = Singleton.IPMoreVizURL;
                }
                else if (Equals(ips[0], Utils.IntToIP(0)))
                {
                    ips[0] = "127.0.0.1";
                }

                return ips;
            }

            set
            {
                for (int i = 0; i < value.Length; i++)
                {
                    int ipAddress = Utils.IPToInt(value[i]);
                    string key = "Server" + i;
                    if (ipAddress != 0)
                    {
                        SaveRegistryValue(key, ipAddress);
                    }
                    else
                    {
                        DeleteRegistryValue(key);
                    }
                }
            }
        }

        public List<ClientInstanceSettings> InstanceSettings
        {
            get
            {
                // Builds one ClientInstanceSettings per configured instance, with indexes 0 to
                // NumberOfInstances minus one; the count is read from the registry again on each
                // loop check.
                List<ClientInstanceSettings> ret = new List<ClientInstanceSettings>(NumberOfInstances);
                for (int index = 0; index < NumberOfInstances; index++)
                {
                    ret.Add(new ClientInstanceSettings(index, "moreViz"));
                }

                return ret;
            }

            set
            {
                // Each entry saves itself; instances not in the list are left untouched.
                foreach (ClientInstanceSettings setting in value)
                {
                    setting.Save();
                }
            }
        }

        public LauncherMode LauncherMode
        {
            get
            {
                int mode = GetRegistryValue<int>(TalsalioRegistry.LauncherMode, -1);
                // A missing value defaults to -1, and any stored number outside the enum is also
                // mapped to -1, so the getter always yields a defined member, None when unknown.
                if (!Enum.IsDefined(typeof (LauncherMode), mode)) { mode = -1; }
                return (LauncherMode)mode;
            }

            set
            {
                SaveRegistryValue(TalsalioRegistry.LauncherMode, (int)value);
                // Subscribers are notified only after the value is written, with null sender and
                // arguments.
                LauncherModeChanged?.Invoke(null, null);
            }
        }
        
        public int LastCaveOutputMode
        {
            get { return GetRegistryValue<int>(TalsalioRegistry.LastOutputMode, -1); }
            set { SaveRegistryValue(TalsalioRegistry.LastOutputMode, value); }
        }
        
        public string TranslatorConfigOutput
        {
            get
            {
                // The default lives in the settings folder, which GetSettingsPath creates.
                string defaultValue = Utils.GetSettingsPath("vrpnTranslator.xml");
                string registryValue = GetRegistryValue<string>(TalsalioRegistry.VrpnSettingsPath, defaultValue);
                // An empty stored path is treated as unset.
                if (string.IsNullOrEmpty(registryValue)) { registryValue = defaultValue; }
                // Check if directory doesn't exist, reset
                if (!Directory.Exists(Path.GetDirectoryName(registryValue)))
                {
                    // When the folder of the stored path is missing, the default path is returned
                    // without being saved and without its file being created.
                    return registryValue = defaultValue;
                }
                // Check if file doesn't exist, reset
                if (!File.Exists(registryValue))
                {
                    // A missing file at an otherwise valid path is created empty so callers can
                    // open it.
                    File.CreateText(registryValue).Close();
                }

                return registryValue;
            }
            set { SaveRegistryValue(TalsalioRegistry.VrpnSettingsPath, value); }
        }
        
        public string VrpnServerFilename
        {
            // Returns null when no value is stored.
            get { return GetRegistryValue<string>(TalsalioRegistry.VrpnServerFilename); }
            set { SaveRegistryValue(TalsalioRegistry.VrpnServerFilename, value); }
        }
        
        public string VrpnServerArgs
        {
            get { return GetRegistryValue<string>(TalsalioRegistry.VrpnServerArgs, ""); }
            set { SaveRegistryValue(TalsalioRegistry.VrpnServerArgs, value); }
        }
        
        public Dictionary<string, string> ProcessNames
        {
            // Backed by a JSON file in the launcher folder rather than the registry; PreCheckJson
            // handles a missing or unreadable file.
            get { return PreCheckJson<Dictionary<string, string>>(Utils.GetLauncherSettingsPath("ProcessNames.json")); }
            set
            {
                // The setter replaces the whole file with indented JSON.
                string jsonToSave = JsonConvert.SerializeObject(value, Formatting.Indented);
                File.WriteAllText(Utils.GetLauncherSettingsPath("ProcessNames.json"), jsonToSave);
            }
        }
        
        public string SteamVRPath
        {
            get {
                // Writes the default path to the registry first when no value is stored, so
                // reading also persists the default.
                TalsalioRegistry.CheckExistenceOfRegistry();
                return GetRegistryValue<string>(TalsalioRegistry.SteamVRPath, @"C:\Program Files (x86)\Steam\steamapps\common\SteamVR\bin\win64\vrmonitor.exe");
            }
            set { SaveRegistryValue(TalsalioRegistry.SteamVRPath, value); }
        }

        public string IPMoreVizURL
        {
            get { return GetRegistryValue<string>(TalsalioRegistry.IPMoreVizURL); }
            set { SaveRegistryValue(TalsalioRegistry.IPMoreVizURL, value); }
        }
        
        public string CollaboIP
        {
            get { return GetRegistryValue<string>(TalsalioRegistry.CollaboIP); }
            // Null is stored as an empty string, so the getter then returns an empty string rather
            // than null.
            set { SaveRegistryValue(TalsalioRegistry.CollaboIP, value ?? ""); }
        }
        
        public int CollaboPort
        {
            // Falls back to Ports.CollaboSendingPort when unset.
            get { return GetRegistryValue<int>(TalsalioRegistry.CollaboPort, Ports.CollaboSendingPort); }
            set { SaveRegistryValue(TalsalioRegistry.CollaboPort, value); }
        }

        public int CollaboWebServerConnection
        {
            get { return GetRegistryValue<int>(TalsalioRegistry.CollaboWebServerConnection, 1); }
            set { SaveRegistryValue(TalsalioRegistry.CollaboWebServerConnection, value); }
        }

        public string SelectedNic
        {
            get { return GetRegistryValue<string>(TalsalioRegistry.SelectedNic); }
            set { SaveRegistryValue(TalsalioRegistry.SelectedNic, value); }
        }
        
        
        public Guid ServiceId
        {
            get
            {
                // A missing or unparsable stored text yields a fresh GUID.
                if (!Guid.TryParse(GetRegistryValue<string>(TalsalioRegistry.ServiceId, ""), out Guid id))
                {
                    id = Guid.NewGuid();
                }
                // The id is written back on every read, so the first generated value persists and
                // later reads return the same GUID.
                ServiceId = id;
                return id;
            }
            set { SaveRegistryValue(TalsalioRegistry.ServiceId, value.ToString()); }
        }
        
        public bool ShowOutputDialog
        {
            get { return GetRegistryValue<int>(TalsalioRegistry.ShowOutputDialog, 1) != 0; }
            set { SaveRegistryValue(TalsalioRegistry.ShowOutputDialog, value ? 1 : 0); }
        }

        /// <summary>
        /// These members and ClientLocation are plain in-memory values; this class does not persist
        /// them.
        /// </summary>
        public string TranslatorBlob { get; set; }
        public string ProgDbXmlData { get; set; }

        public Dictionary<string, string> AppDataLocationFiles { get; set; }
        public Dictionary<string, string> AppDataStereoFiles { get; set; }
        public Dictionary<string, string> AppDataFlagsFiles { get; set; }
        /// <summary>
        /// True only if the named value is present in the client key, whatever its type.
        /// </summary>
        public static bool Exists(string setting) => TalsalioRegistry.OpenClientRegistry().GetValue(setting) != null;
        public event EventHandler LauncherModeChanged;
        public event EventHandler CustomProcessesChanged;
        /// <summary>
        /// Protected, so only this class or a subclass can raise CustomProcessesChanged; handlers
        /// get null sender and arguments.
        /// </summary>
        protected void OnCustomProcessesChanged()
        {
            CustomProcessesChanged?.Invoke(null, null);
        }

        #region Generic Registry Functions

        /// <summary>
        /// The default is returned when the value is absent; the result is cast directly, so a
        /// stored kind that does not match T, for example text read as int, throws
        /// InvalidCastException.
        /// </summary>
        protected static T GetRegistryValue<T>(string name, object defaultVal = null)
            => (T)TalsalioRegistry.OpenClientRegistry().GetValue(name, defaultVal);

        /// <summary>
        /// RegistryKey.SetValue infers the kind from the object: an int becomes a DWORD and a
        /// string a text value.
        /// </summary>
        protected static void SaveRegistryValue(string name, object value) 
            => TalsalioRegistry.OpenClientRegistry().SetValue(name, value);

        protected static void DeleteRegistryValue(string name)
        {
            // Passing false means deleting a value that is not there is not an error.
            TalsalioRegistry.OpenClientRegistry().DeleteValue(name, false);
        }

        /// <summary>
        /// Guarantees the file exists and holds usable JSON: an empty file deserializes to null,
        /// and a file that fails to parse is treated the same way, so in both cases a new T is
        /// written back as JSON, for a dictionary the text {}. A corrupt file is thus replaced.
        /// </summary>
        protected static T PreCheckJson<T>(string settingsPath) where T : new()
        {
            if (!File.Exists(settingsPath)) { File.Create(settingsPath).Close(); }
            string text = File.ReadAllText(settingsPath);
            T deserializedObj;
            try { deserializedObj = JsonConvert.DeserializeObject<T>(text); }
            catch (JsonException) { deserializedObj = default(T); }
            
            if (Equals(deserializedObj, null))
            {
                deserializedObj = new T();
                File.WriteAllText(settingsPath, JsonConvert.SerializeObject(deserializedObj));
            }
            return deserializedObj;
        }

        #endregion
    }
}
