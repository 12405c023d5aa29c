/*
 * Centralizes access to the current user's registry key for the client, whose path comes from an
 * application resource, and holds the value names that LauncherSettings reads and writes. OpenKey
 * walks a backslash-separated path and creates missing levels, and every accessor opens the key
 * anew. It also seeds a default executable path when none is stored and registers a URL protocol
 * handler under the classes root.
 */
using System;
using Microsoft.Win32;

namespace Launcher.Models
{
    public static class TalsalioRegistry
    {
        /// <summary>
        /// Opens or attempts to create the specified directory
        /// </summary>
        /// <param name="path">Direct path to the desired directory</param>
        public static RegistryKey OpenKey(string path)
        {
            // Each level is created if missing or opened if present, writable, starting under
            // HKEY_CURRENT_USER; for A\B the walk opens A, then A\B, and closes A. Intermediate
            // keys are closed, the root is not, and the caller owns the returned key.
            RegistryKey key = Registry.CurrentUser;
            foreach (string subkey in path.Split('\\'))
            {
                RegistryKey parent = key;
                key = key.CreateSubKey(subkey, true);
                if (parent != Registry.CurrentUser)
                {
                    parent.Close();
                }
            }
            return key;
        }

        public static void CheckExistenceOfRegistry()
        {
            // Writes the default path only when the value is absent; the second write through
            // LauncherSettings stores the same text again.
            if (OpenClientRegistry().GetValue(SteamVRPath) == null)
            {
                OpenClientRegistry().SetValue(SteamVRPath, @"C:\Program Files (x86)\Steam\steamapps\common\SteamVR\bin\win64\vrmonitor.exe");
                LauncherSettings.Singleton.SteamVRPath = @"C:\Program Files (x86)\Steam\steamapps\common\SteamVR\bin\win64\vrmonitor.exe";
            }
        }
        /// <summary>
        /// Tries to open the client registry location. If it doesn't exist, attempts to create it.
        /// </summary>
        /// <returns>A reference to the RegistryKey of the clientKey</returns>
        public static RegistryKey OpenClientRegistry() 
            => OpenKey((string)System.Windows.Application.Current.FindResource("RegistryPath"));

        public static void RegisterUrlHandler(string protocolName, string exePath, string iconPath = null)
        {
            // Writing under the classes root can fail without sufficient rights; every exception
            // here is caught, so the method returns silently either way.
            try
            {
                // CreateSubKey opens the key when it already exists, so registering twice
                // overwrites the same values.
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(protocolName))
                {
                    // An empty URL Protocol value marks the key as a URL scheme for the shell.
                    key.SetValue("URL Protocol", "");
                    if (iconPath != null)
                    {
                        // The ,1 suffix selects icon index 1 inside the file at iconPath.
                        using (RegistryKey icon = key.CreateSubKey("DefaultIcon"))
                            icon.SetValue("", $"{iconPath},1");
                    }
                    // Quoted, so that a path or URL with spaces reaches exePath as one argument.
                    using (RegistryKey command = key.CreateSubKey(@"shell\Open\command"))
                        command.SetValue("", $"\"{exePath}\" \"%1\"");
                }
            }
            catch (Exception) {} // Not going to throw these up because they are non-critical
        }
        
        
        public static readonly string ScreenType = "Screen", Controller = "Controller";

        public static readonly string VrpnSettingsPath = "VRPN_SettingsPath";
        public static readonly string NumberOfInstances = "StartMoreVizCount";
        public static readonly string HotKeys = "HotKeys";
        public static readonly string ConnectionType = "NetworkType";
        public static readonly string LauncherMode = "LauncherMode";
        public static readonly string CompositionMode = "Composition";
        
        public static readonly string VrpnServerFilename = "VRPNServerFilename";
        public static readonly string VrpnServerArgs = "VRPNServerArguments";
        public static readonly string CustomProcessFilename = "CustomProcessFilename";
        
        public static readonly string LastOutputMode = "LastCaveOutputMode";
        public static readonly string SteamVRPath = "SteamVRPath";
        public static readonly string LocalOnly = "LocalOnly";

        public static readonly string CollaboIP = "CollaboIP";
        public static readonly string CollaboPort = "CollaboPort";
        public static readonly string CollaboWebServerConnection = "CollaboWebServerConnection";
        public static readonly string CollaboMode = "CollaboMode";
        public static readonly string IPMoreVizURL = "IPMoreVizURL";

        /// <summary>
        /// These two names come from Utils, so both places use the same value names.
        /// </summary>
        public static readonly string SelectedNic = Utils.SelectedNicRegistryName;
        public static readonly string ServiceId = Utils.ServiceId;
        public static readonly string ShowOutputDialog = "ShowOutputDialog";
        
        public static readonly string VrpnFirstConfig = "VrpnFirstConfig";
        public static readonly string VrpnIP0 = "VRPN_Server0";
        public static readonly string VrpnPort0 = "VRPN_Port0";
        public static readonly string NoServiceMode = "NoServiceMode";
    }
}
