/*
 * Settings window whose tabs each hold an ISaveable control; Save walks the tabs in order, stops
 * at the first one that refuses, and may prompt to restart running clients. Two static flags carry
 * unsaved-change state that Close checks before closing. Export saves, copies each instance's ini
 * file into a new numbered backup directory, folds app data files and the translator config into
 * the settings singleton as base64, and writes the singleton as JSON. Import reads such a file,
 * applies its instance settings and client location at once, and on confirmation writes the
 * embedded files back to disk and restarts the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Launcher.ProcessConfigurations;
using Launcher.Components.Settings;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WpfThemes.Dialogs;
using Launcher.Models;
using Launcher.Connection;
using MessageBox = WpfThemes.Dialogs.MessageBox;

// ReSharper disable SuggestVarOrType_Elsewhere
// ReSharper disable SuggestVarOrType_BuiltInTypes
// ReSharper disable LocalizableElement

namespace Launcher.Dialogs
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class SettingsDialog : Window
    {
        /// <summary>
        /// Root for the numbered backup directories of client ini files that Export creates.
        /// </summary>
        private static readonly string backupDirBase = Utils.GetLauncherSettingsPath("Clients");
        private static readonly string backupDirPrefix = "clients_";

        public SettingsDialog()
        {
            Utils.Log($"Initializing {GetType().Name}...");
            InitializeComponent();
            Utils.Log($"{GetType().Name} initialized!");
            
            // Activated once loaded so the dialog opens in front with keyboard focus.
            Loaded += (_, __) =>
            {
                Activate();
                Focus();
            };
        }

        /// <summary>
        /// Static, so pending-change state outlives any one dialog instance; this class only reads
        /// and clears these flags.
        /// </summary>
        public static bool SettingsChanged { get; set; } = false;
        public static bool ClientSettingsChanged { get; set; } = false;

        /// <summary>
        /// Yes saves and closes unless a tab refuses, No discards by falling through to clear the
        /// flag, and Cancel keeps the dialog open.
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            if (SettingsChanged)
            {
                var result = MessageBox.Show("Settings have been changed, do you want to save?", "Settings",
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    Save();
                    // A tab that refused to save leaves the flag set; the dialog stays open.
                    if (SettingsChanged)
                    {
                        return;
                    }
                }
                else if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
            }

            SettingsChanged = false;
            // Calls Window.Close; this overload, taking sender and event arguments, is the button
            // handler.
            Close();
        }

        private void Save()
        {
            foreach (var item in SettingsTabs.Items)
            {
                // Each tab's content must be a Grid whose first child implements ISaveable; any
                // other layout throws an InvalidCastException here.
                var child = (ISaveable)((Grid)((TabItem)item).Content).Children[0];
                Utils.Log($"Saving settings for {child.GetType().Name}");
                // Stops at the first tab that refuses, leaving later tabs unsaved and
                // SettingsChanged still true, which is what Close checks.
                if (child.Save() == false)
                {
                    return;
                }
            }


            SettingsChanged = false;

            // The restart prompt appears only when clients are running and a client-side setting
            // changed; short-circuiting skips the message box otherwise.
            if (TcpConnection.AreClientsRunning && ClientSettingsChanged
                && MessageBox.Show(
                    "To apply the changes you need to restart all moreViz instances. Do you want to restart them now?",
                    "Restart moreViz", System.Windows.Forms.MessageBoxButtons.YesNo) ==
                System.Windows.Forms.DialogResult.Yes)
            {
                TcpConnection.RestartClients();
            }

            // Cleared whichever answer is given, so the prompt isn't repeated on the next save.
            ClientSettingsChanged = false;
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private string GetIniBackupDir(int index)
        {
            // For example index 3 gives backupDirBase\clients_3.
            return Path.Combine(backupDirBase, $"{backupDirPrefix}{index}");
        }

        private void ExportAllLocalAppDataFiles()
        {
            ExportLocalAppDataFiles("location");
            ExportLocalAppDataFiles("stereo");
            ExportLocalAppDataFiles("flags");
            ExportProgDbXml();
        }

        /// <summary>
        /// Collects every file with the given extension from the app data folder as base64 keyed by
        /// file name and stores the map in the matching settings property; if the folder is missing
        /// or holds no such files, the property keeps its previous value.
        /// </summary>
        private void ExportLocalAppDataFiles(string fileExtensionWithoutDot)
        {
            var localAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "moreViz");
            var files = new Dictionary<string, string>();
            if (Directory.Exists(localAppDataFolder))
            {
                var filter = $"*.{fileExtensionWithoutDot}";
                var foundFiles = Directory.GetFiles(localAppDataFolder, filter);
                if (foundFiles.Length == 0)
                {
                    return;
                }
                
                foreach (var foundFile in foundFiles)
                {
                    var fileName = Path.GetFileName(foundFile);
                    // read the whole file as base64, stored under its file name
                    var text = Convert.ToBase64String(File.ReadAllBytes(foundFile));
                    files[fileName] = text;
                }

                // The match is case-insensitive through ToLower; an extension with no case here
                // collects files but stores nothing.
                switch (fileExtensionWithoutDot.ToLower())
                {
                    case "location":
                        CustomLauncherSettings.Singleton.AppDataLocationFiles = files;
                        return;
                    case "flags":
                        CustomLauncherSettings.Singleton.AppDataFlagsFiles = files;
                        return;
                    case "stereo":
                        CustomLauncherSettings.Singleton.AppDataStereoFiles = files;
                        return;
                }
            }
        }
        
        private void ExportProgDbXml()
        {
            var localAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "moreViz");
            var filePath = Path.Combine(localAppDataFolder, "progDb.xml");
            // A missing file leaves the previous ProgDbXmlData in the settings untouched.
            if (!File.Exists(filePath))
            {
                return;
            }
            
            var text = Convert.ToBase64String(File.ReadAllBytes(filePath));
            CustomLauncherSettings.Singleton.ProgDbXmlData = text;
        }

        private void ImportProgDbXml(LauncherSettings newSettings)
        {
            var localAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "moreViz");
            var filePath = Path.Combine(localAppDataFolder, "progDb.xml");
            var blob = newSettings.ProgDbXmlData;
            // With no exported data the existing file on disk is kept; otherwise it is
            // overwritten.
            if (blob == null)
            {
                return;
            }
            var rawBytes = Convert.FromBase64String(blob);
            File.WriteAllBytes(filePath, rawBytes);
        }

        /// <summary>
        /// Only the file name of the exported translator path is kept. The blob is rewritten into
        /// Documents\obtaVio, and the setting is repointed there.
        /// </summary>
        private void CreateVrpnTranslatorForImport(LauncherSettings newSettings)
        {
            // SpecialFolder.Personal is the user's Documents folder; the subfolder is created if
            // needed.
            var obtaVioPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "obtaVio");
            if (!Directory.Exists(obtaVioPath))
            {
                Directory.CreateDirectory(obtaVioPath);
            }

            // Only the file name of the exported path is used, so the directory part recorded at
            // export is discarded.
            var filename = Path.GetFileName(newSettings.TranslatorConfigOutput);
            var newTranslatorPath = Path.Combine(obtaVioPath, filename);
            var blob = newSettings.TranslatorBlob;
            var rawBytes = Convert.FromBase64String(blob);
            File.WriteAllBytes(newTranslatorPath, rawBytes);

            CustomLauncherSettings.Singleton.TranslatorConfigOutput = newTranslatorPath;
        }
        
        
        
        /// <summary>
        /// Writes every entry of the three imported file maps into the app data folder, overwriting
        /// files of the same name, then restores the progDb.xml file.
        /// </summary>
        private void ImportAllNonIniLocalAppDataFiles(LauncherSettings newSettings)
        {
            var localAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "moreViz");
            if (!Directory.Exists(localAppDataFolder))
            {
                Directory.CreateDirectory(localAppDataFolder);
            }
            
            // import all, overwrite old ones
            var importFromDicts = new List<Dictionary<string, string>>
            {
                newSettings.AppDataLocationFiles,
                newSettings.AppDataFlagsFiles,
                newSettings.AppDataStereoFiles,
            };

            foreach (var importFromDict in importFromDicts)
            {
                if (importFromDict == null)
                {
                    continue;
                }

                foreach (var loc in importFromDict)
                {
                    // GetFileName strips any directory part of the key, so every file lands
                    // directly in the app data folder; empty, "." and ".." names are skipped.
                    var fileName = Path.GetFileName(loc.Key);
                    if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                    {
                        continue;
                    }

                    var newPath = Path.Combine(localAppDataFolder, fileName);
                    var blob = loc.Value;
                    var rawBytes = Convert.FromBase64String(blob);
                    File.WriteAllBytes(newPath, rawBytes);
                }
            }

            ImportProgDbXml(newSettings);
        }
        
        private void Export(object sender, RoutedEventArgs e)
        {
            // Saving first puts the tabs' current values into the settings singleton before it is
            // serialised.
            Save();
            var fileDialog = new SaveFileDialog
            {
                Filter = "JSON|*.json",
                Title = "Export Launcher Settings"
            };
            var res = fileDialog.ShowDialog();
            if (res == true)
            {
                // back up the client ini files into the next free clients_%n directory
                Directory.CreateDirectory(backupDirBase);
                int backupIndex = 0;
                // Probes upward from 0 for the first unused directory; with clients_0 and
                // clients_1 present it picks 2.
                while (Directory.Exists(GetIniBackupDir(backupIndex)))
                {
                    backupIndex++;
                }

                // Stored in the exported JSON so an import knows which backup directory holds this
                // export's ini files.
                CustomLauncherSettings.Singleton.ClientLocation = backupIndex;
                var thisBackupDir = GetIniBackupDir(backupIndex);
                Directory.CreateDirectory(thisBackupDir);
                // Copies the ini file of each instance index from 0 to NumberOfInstances - 1 that
                // exists; missing ones are skipped.
                for (var i = 0; i < CustomLauncherSettings.Singleton.NumberOfInstances; i++)
                {
                    var path = Utils.GetIniPath(i);
                    if (File.Exists(path))
                    {
                        var newPath = Path.Combine(thisBackupDir, Utils.GetIniFilename(i));
                        File.Copy(path, newPath, overwrite: true);
                    }
                }
                
                ExportAllLocalAppDataFiles();
                // get translator config specified in the GUI (or auto generated one)
                var translatorBytes = File.ReadAllBytes(CustomLauncherSettings.Singleton.TranslatorConfigOutput);
                CustomLauncherSettings.Singleton.TranslatorBlob = Convert.ToBase64String(translatorBytes);

                // store launcher settings
                string settingsString = JsonConvert.SerializeObject(CustomLauncherSettings.Singleton);
                File.WriteAllText(fileDialog.FileName, settingsString);
            }
        }

        private class TempSettingsHolder
        {
            public int? ClientLocation { get; set; }
        }

        private void Import(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog
            {
                Filter = "JSON|*.json",
                Title = "Import Launcher Settings"
            };
            var res = fileDialog.ShowDialog();
            if (res == true)
            {
                if (File.Exists(fileDialog.FileName))
                {
                    try
                    {
                        var file = File.ReadAllText(fileDialog.FileName);
                        var jObject = JObject.Parse(file);
                        // InstanceSettings is deserialised from its own JSON token; a file without
                        // that key makes this line throw, which the catch below reports.
                        var instanceSettingsJson = jObject["InstanceSettings"].ToString();
                        var instanceSettings = JsonConvert.DeserializeObject<List<ClientInstanceSettings>>(instanceSettingsJson);
                        
                        var newSettings = JsonConvert.DeserializeObject<CustomLauncherSettings>(file);
                        
                        // These two values take effect in memory before the user answers the
                        // restart prompt, so they stay applied even if No is chosen.
                        CustomLauncherSettings.Singleton.ClientLocation = newSettings.ClientLocation;
                        CustomLauncherSettings.Singleton.InstanceSettings = instanceSettings;


                        var result = MessageBox.Show("Restart launcher to apply changes?",
                            "Restart Launcher",
                            System.Windows.Forms.MessageBoxButtons.YesNo);
                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            // Disk writes happen only on Yes: the translator file first, then the
                            // app data files.
                            CreateVrpnTranslatorForImport(newSettings);
                            ImportAllNonIniLocalAppDataFiles(newSettings);
                            
                            // Starts a new process of the same executable, then shuts this one
                            // down.
                            Process.Start(System.Reflection.Assembly.GetExecutingAssembly().Location);
                            Application.Current.Shutdown();
                        }
                        
                        
                    }
                    catch (Exception exception)
                    {
                        // Any failure in parsing, base64 decoding or file writing lands here;
                        // values already assigned to the singleton are not rolled back.
                        Utils.Log($"Failed to import settings: {exception.Message}");
                        Utils.Log($"StackTrace: {exception.StackTrace}");
                        MessageBox.Show($"Failed to import settings: {exception.Message}");
                    }
                }
            }
        }
    }
}
