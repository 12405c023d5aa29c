using Launcher.Components;
using Launcher.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using WpfThemes.Components;

namespace Launcher.Dialogs
{
    public partial class VrpnSelection : Window
    {
        /// <summary>
        /// Collapsed by default; only the last "Custom" entry, which has no file name, makes the
        /// filename and argument fields visible.
        /// </summary>
        public static readonly DependencyProperty ExtraArgsProperty =
          DependencyProperty.Register(nameof(ExtraArgs), typeof(Visibility),
          typeof(VrpnSelection), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Visibility of the fields for a custom server
        /// </summary>
        public Visibility ExtraArgs
        {
            get => (Visibility)GetValue(ExtraArgsProperty);
            set => SetValue(ExtraArgsProperty, value);
        }

        public static readonly DependencyProperty FilenameProperty =
          DependencyProperty.Register(nameof(Filename), typeof(string),
          typeof(VrpnSelection), new PropertyMetadata());

        /// <summary>
        /// Gets or sets the file name of the vrpn server
        /// </summary>
        public string Filename
        {
            get => (string)GetValue(FilenameProperty);
            set => SetValue(FilenameProperty, value);
        }

        public static readonly DependencyProperty ArgsProperty =
          DependencyProperty.Register(nameof(Args), typeof(string),
          typeof(VrpnSelection), new PropertyMetadata());

        /// <summary>
        /// Gets or sets the arguments of the vrpn server
        /// </summary>
        public string Args
        {
            get => (string)GetValue(ArgsProperty);
            set => SetValue(ArgsProperty, value);
        }

        /// <summary>
        /// Predefined servers loaded from app resources
        /// </summary>
        private VrpnProcessData[] vrpnServers;

        public VrpnSelection()
        {
            InitializeComponent();
            Filename = CustomLauncherSettings.Singleton.VrpnServerFilename;
            Args = CustomLauncherSettings.Singleton.VrpnServerArgs;
            InitSelection();
            DataContext = this;
        }

        /// <summary>
        /// Initializes the dropdown selection by choosing a known vrpn server
        /// </summary>
        private void InitSelection()
        {
            // Load vrpn server configurations from app resources
            vrpnServers = (VrpnProcessData[])Application.Current.FindResource("VrpnServers");
            // Use this server as default value
            foreach (VrpnProcessData s in vrpnServers) {
                // A preset only matches when both file name and arguments equal the saved ones; a
                // null on either side counts as no match.
                if (s.Filename?.Equals(CustomLauncherSettings.Singleton.VrpnServerFilename) ?? false) {
                    if (s.Arguments?.Equals(CustomLauncherSettings.Singleton.VrpnServerArgs) ?? false) {
                        ServerCombo.SelectedItem = s;
                        break;
                    }
                }
            }
            // Select <Custom> if server wasn't found in predefined servers
            if (ServerCombo.SelectedItem == null && CustomLauncherSettings.Singleton.VrpnServerFilename != null) {
                // Assumes the last resource entry is the custom entry; this runs only when no
                // preset matched and a filename is stored.
                ServerCombo.SelectedItem = vrpnServers[vrpnServers.Length - 1];
                // Filename and Args are set again because selecting the custom entry fires
                // ChangeVrpnServer, which leaves the stored values alone for a null filename.
                Filename = CustomLauncherSettings.Singleton.VrpnServerFilename;
                Args = CustomLauncherSettings.Singleton.VrpnServerArgs;
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Change the selected vrpn server and show/hide the extra args textbox if <Custom> has been clicked
        /// </summary>
        private void ChangeVrpnServer(object sender, SelectionChangedEventArgs e)
        {
            // Save vrpn filename and arguments to config file
            VrpnProcessData server = (VrpnProcessData)e.AddedItems[0];
            // Presets overwrite the stored filename and arguments right away; the custom entry
            // keeps what the user typed.
            if (server.Filename != null) {
                CustomLauncherSettings.Singleton.VrpnServerFilename = server.Filename;
                CustomLauncherSettings.Singleton.VrpnServerArgs = server.Arguments;
                ExtraArgs = Visibility.Collapsed;
            }
            else {
                ExtraArgs = Visibility.Visible;
            }
        }

        /// <summary>
        /// Show a file open dialog to select a vrpn server executable manually
        /// </summary>
        private void SelectFile(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Executable Files|*.exe|Batch Files|*.bat";
            // Both settings and the shown text are updated; the text box change also fires
            // UpdateFilename with the same value.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                Filename = openFileDialog.FileName;
                CustomLauncherSettings.Singleton.VrpnServerFilename = openFileDialog.FileName;
            }
        }

        private void UpdateFilename(object sender, TextChangedEventArgs e)
        {
            // The text boxes bind one way, so these handlers are the only path that writes edited
            // text back to the settings, on every keystroke.
            CustomLauncherSettings.Singleton.VrpnServerFilename = ((TextBox)sender).Text;
        }

        private void UpdateArgs(object sender, TextChangedEventArgs e)
        {
            CustomLauncherSettings.Singleton.VrpnServerArgs = ((TextBox)sender).Text;
        }

        /// <summary>
        /// Centering is done by hand because the window sets no startup location; it runs again on
        /// resize so growing the window, such as when the custom fields appear, keeps it centered.
        /// </summary>
        private void CenterOnMainWindow()
        {
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow != null) {
                // For example a 800-wide main window at Left 100 and a 300-wide dialog gives Left
                // 100 + 400 - 150 = 350.
                Left = mainWindow.Left + mainWindow.ActualWidth / 2 - this.ActualWidth / 2;
                Top = mainWindow.Top + mainWindow.ActualHeight / 2 - this.ActualHeight / 2;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CenterOnMainWindow();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CenterOnMainWindow();
        }
    }
}
