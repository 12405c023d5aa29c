/*
 * Main launcher window, bound to itself as DataContext, exposing process configurations from the
 * BaseConfigurations application resource, VRPN configurations and license and mode flags as
 * dependency properties for its XAML. A single settings dialog is kept in a static field:
 * OpenConfiguration creates it on first request, later requests and restoring this window bring it
 * back to the front, and its Closed event clears the field. A static VRPN event toggles a dimming
 * overlay while VRPN settings are open. Choosing a mode writes it to the shared
 * CustomLauncherSettings singleton, and the close button shuts down the whole application.
 */
using Launcher.Connection;
using Launcher.Models;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Launcher.ProcessConfigurations;
using WpfThemes.Dialogs;
using MessageBox = WpfThemes.Dialogs.MessageBox;

namespace Launcher.Dialogs
{
    /// <summary>
	/// Interaction logic for Launchers.xaml
	/// </summary>
	public partial class Launchers : Window
	{
        public static readonly DependencyProperty BaseProcessesProperty =
            DependencyProperty.Register("BaseProcesses", typeof(ProcessConfiguration[]), typeof(Launchers),
                new PropertyMetadata());

        public ProcessConfiguration[] BaseProcesses
        {

            get => (ProcessConfiguration[])GetValue(BaseProcessesProperty);
            set => SetValue(BaseProcessesProperty, value);
        }
        public static readonly DependencyProperty ScreenProcessProperty =
            DependencyProperty.Register("ScreenProcess", typeof(VrpnConfiguration), typeof(Launchers),
                new PropertyMetadata());

        public static readonly DependencyProperty ControllerProcessProperty =
            DependencyProperty.Register("ControllerProcess", typeof(VrpnConfiguration), typeof(Launchers),
                new PropertyMetadata());

        public VrpnConfiguration ScreenProcess
        {

            get => (VrpnConfiguration)GetValue(ScreenProcessProperty);
            set => SetValue(ScreenProcessProperty, value);
        }

        public VrpnConfiguration ControllerProcess
        {

            get => (VrpnConfiguration)GetValue(ControllerProcessProperty);
            set => SetValue(ControllerProcessProperty, value);
        }


        /// <summary>
        /// Metadata defaults are read from the settings singleton once, when this type's dependency
        /// properties are registered; later changes to the singleton don't alter the default, which
        /// is why the constructor assigns LauncherMode again.
        /// </summary>
        public static readonly DependencyProperty LauncherModeProperty =
            DependencyProperty.Register("LauncherMode", typeof(int), typeof(Launchers),
                new PropertyMetadata((int)CustomLauncherSettings.Singleton.LauncherMode));

        public int LauncherMode
        {
            get => (int)GetValue(LauncherModeProperty);
            set => SetValue(LauncherModeProperty, value);
        }

        public static readonly DependencyProperty IsDimmedProperty =
            DependencyProperty.Register("IsDimmed", typeof(Visibility), typeof(Launchers),
                new PropertyMetadata(Visibility.Collapsed));

        public Visibility IsDimmed
        {
            get => (Visibility)GetValue(IsDimmedProperty);
            set => SetValue(IsDimmedProperty, value);
        }

        /// <summary>
        /// Like LauncherMode's default, this value is captured once at registration, and nothing in
        /// this class refreshes it afterwards.
        /// </summary>
        public static readonly DependencyProperty IsEducationalProperty =
            DependencyProperty.Register("IsEducational", typeof(bool), typeof(Launchers),
                new PropertyMetadata(CustomLauncherSettings.Singleton.IsEducationalLicense));

        public bool IsEducational
        {
            get => (bool)GetValue(IsEducationalProperty);
            set => SetValue(IsEducationalProperty, value);
        }

        public static readonly DependencyProperty IsResellerProperty =
            DependencyProperty.Register("IsReseller", typeof(bool), typeof(Launchers),
                new PropertyMetadata(CustomLauncherSettings.Singleton.IsResellerLicense));

        public bool IsReseller
        {
            get => (bool)GetValue(IsResellerProperty);
            set => SetValue(IsResellerProperty, value);
        }

        public string ApplicationVersion { get; set; } = "v1.16.210119";
        
        public Launchers()
        {
            InitializeComponent();
            LoadLaunchers();

            LauncherMode = (int)CustomLauncherSettings.Singleton.LauncherMode;

            // This is a static event, so the subscription is removed when the window closes;
            // otherwise it would keep the closed window alive.
            VrpnConfiguration.VrpnSettingsOpened += OnVrpnSettingsOpened;
            Closed += (sender, e) => VrpnConfiguration.VrpnSettingsOpened -= OnVrpnSettingsOpened;
            // Pointing DataContext at the window itself lets the XAML bind to these dependency
            // properties by name.
            DataContext = this;

            StateChanged += OnStateChanged;
        }
        
        /// <summary>
        /// Restoring the main window also restores and activates any open settings dialog, so it
        /// reappears in front instead of staying minimised.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                Activate();
                Focus();
                
                if (settingsDialog != null)
                {
                    if (settingsDialog.WindowState == WindowState.Minimized)
                    {
                        settingsDialog.WindowState = WindowState.Normal;   
                    }
                    settingsDialog.Activate();
                    settingsDialog.Focus();
                }
            }
        }

        /// <summary>
        /// Runs only when the window is collected; it repeats the unsubscription done by the Closed
        /// handler and detaches ClearSettingsWindow from the shared dialog.
        /// </summary>
        ~Launchers()
        {
            VrpnConfiguration.VrpnSettingsOpened -= OnVrpnSettingsOpened;
            if (settingsDialog != null)
            {
                settingsDialog.Closed -= ClearSettingsWindow;
            }
        }

        private void OnVrpnSettingsOpened(object sender, VrpnSettingsOpenedEventArgs e)
        {
            // IsDimmed drives the dimming overlay: Visible while VRPN settings are open, Collapsed
            // once they close.
            IsDimmed = e.IsOpened ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LoadLaunchers()
        {
            // FindResource throws if no BaseConfigurations resource exists in the application
            // resources.
            BaseProcesses = (ProcessConfiguration[])Application.Current.FindResource("BaseConfigurations");
        }

        /// <summary>
        /// Static, so at most one settings dialog exists across all Launchers instances; null means
        /// none is open.
        /// </summary>
        private static SettingsDialog settingsDialog;

        private void OpenConfiguration(object sender, RoutedEventArgs e)
        {
            // The first request creates the dialog owned by this window and hooks Closed so the
            // field gets reset; later requests only restore and focus the existing one.
            if (settingsDialog == null)
            {
                settingsDialog = new SettingsDialog {Owner = this};
                settingsDialog.Closed += ClearSettingsWindow;
                settingsDialog.Show();
                settingsDialog.Activate();
                return;
            }

            if (settingsDialog.WindowState == WindowState.Minimized)
            {
                settingsDialog.WindowState = WindowState.Normal;
            }

            settingsDialog.Activate();
            settingsDialog.Focus();
        }

        /// <summary>
        /// Unhooks itself before clearing the field, so the closed dialog keeps no handler and the
        /// next OpenConfiguration builds a fresh dialog.
        /// </summary>
        private void ClearSettingsWindow(object sender, EventArgs e)
        {
            if (settingsDialog != null)
            {
                settingsDialog.Closed -= ClearSettingsWindow;
            }

            settingsDialog = null;
        }

        private void ManualUpdate(object sender, EventArgs e)
        {
            // Forces a synchronous layout pass whenever the event it handles fires.
            UpdateLayout();
        }

        private void Minimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Ends the whole application, not just this window, so any open settings dialog closes
        /// with it.
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow = null;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// CanExecute handler that enables whatever command is bound to it, unconditionally.
        /// </summary>
        public void YesMan(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        
        private void ShowHelp(object sender, RoutedEventArgs e)
        {
            // Relative to the current working directory; if the process starts from elsewhere the
            // file isn't found and the message box is shown.
            string pdfPath = "..\\Documents\\moreViz Manual.pdf";

            try
            {
                Process.Start(pdfPath);
            }
            catch (Win32Exception)
            {
                MessageBox.Show($"Could not start the PDF guide in {pdfPath}. Please make sure you haven't moved the executable anywhere");
            }
        }

        private void UpdateMode(object sender, SelectionChangedEventArgs e)
        {
            // LauncherMode holds the selected int; only values defined in the LauncherMode enum
            // are written back to the shared settings, so for example -1 is ignored unless the
            // enum defines it.
            if (Enum.IsDefined(typeof(LauncherMode), LauncherMode))
            {
                CustomLauncherSettings.Singleton.LauncherMode = (LauncherMode)LauncherMode;
            }
        }

        /// <summary>
        /// Does nothing when no dialog exists; otherwise shows it if hidden, un-minimises it and
        /// brings it forward.
        /// </summary>
        public void ActivateConfigWindow()
        {
            if (settingsDialog == null)
            {
                return;
            }

            if (!settingsDialog.IsVisible)
            {
                settingsDialog.Show();
            }

            if (settingsDialog.WindowState == WindowState.Minimized)
            {
                settingsDialog.WindowState = WindowState.Normal;
            }

            // Briefly making the dialog topmost forces it above other windows while it is
            // activated; resetting right after keeps it from staying on top.
            settingsDialog.Topmost = true;
            settingsDialog.Activate();
            settingsDialog.Topmost = false;
            settingsDialog.Focus();
        }
    }
}
