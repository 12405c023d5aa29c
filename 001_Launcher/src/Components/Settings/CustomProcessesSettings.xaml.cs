/*
 * Settings page for a user-maintained list of extra programs. The constructor copies the saved
 * list into an observable collection that the view binds to. Adding and removing edit only that
 * collection and mark the settings dialog as changed, while Browse fills in an entry's file. Save
 * writes the collection back, dropping each entry whose file name is empty or whitespace.
 */
using Launcher.Dialogs;
using Launcher.Models;
using Launcher.ProcessConfigurations;

using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using WpfThemes.Components;

namespace Launcher.Components.Settings
{
    /// <summary>
    /// Interaction logic for CustomProcessesSettings.xaml
    /// </summary>
    public partial class CustomProcessesSettings : UserControl, ISaveable
    {
        public ObservableCollection<CustomProcessConfiguration> Processes { get; set; }

        #region Constructors

        public CustomProcessesSettings()
        {
            // A copy of the saved list; adding or removing rows changes only this collection until
            // Save.
            Processes = new ObservableCollection<CustomProcessConfiguration>(CustomLauncherSettings.Singleton.CustomProcesses);

            Utils.Log($"Initializing {GetType().Name}...");
            InitializeComponent();
            Utils.Log(GetType().Name + " initialized!");

            DataContext = this;
        }

        #endregion

        #region GUI functions

        private void AddProcess(object sender, RoutedEventArgs e)
        {
            // New entries start without a file name, so one left empty is dropped by Save.
            Processes.Add(new CustomProcessConfiguration());
            SettingsChanged();
        }

        private void RemoveProcess(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row's entry.
            Processes.Remove((CustomProcessConfiguration) ((FrameworkElement) sender).DataContext);
            SettingsChanged();
        }

        private void Browse(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog()
            {
                Filter = "Executable Files|*.exe|Batch Files|*.bat"
            };
            if (openFileDlg.ShowDialog() == DialogResult.OK)
            {
                FrameworkElement sourceButton = (FrameworkElement)sender;
                CustomProcessConfiguration process = (CustomProcessConfiguration)sourceButton.DataContext;
                
                // The entry keeps the full path while the box shows only the file name; for
                // example, C:\Tools\run.bat is stored in full and shown as run.bat.
                process.Filename = openFileDlg.FileName;

                // Both boxes are found by name through the button's parent; FindName returns null
                // when a name is not found.
                FrameworkElement thisParent = (FrameworkElement)sourceButton.Parent;

                string filename = Path.GetFileName(process.Filename);
                TextBox filenameBox = (TextBox)thisParent.FindName("FilenameBox");
                filenameBox.SetValue(TextBox.TextProperty, filename);

                TextBox nameBox = (TextBox)thisParent.FindName("NameBox");
                // A name the user already typed is kept; only a blank name is filled from the file
                // name.
                if (string.IsNullOrWhiteSpace(nameBox.Text))
                {
                    nameBox.SetValue(TextBox.TextProperty, filename);
                }
            }
        }

        private void SettingsChanged()
        {
            SettingsDialog.SettingsChanged = true;
        }

        private void SettingsChanged(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            SettingsChanged();
        }

        #endregion



        public bool Save()
        {
            // Entries with an empty or whitespace file name are discarded.
            CustomLauncherSettings.Singleton.CustomProcesses = Processes.Where(p => !string.IsNullOrWhiteSpace(p.Filename)).ToList();
            return true;
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            Save();
        }
    }
}
