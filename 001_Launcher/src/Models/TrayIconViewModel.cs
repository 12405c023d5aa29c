/*
 * Backs the tray icon menu with two bindable lists and four commands. It subscribes to the shared
 * CustomLauncherSettings instance. A launcher mode change reloads ModeProcesses from the
 * ModeConfigurations application resource, indexed by the mode value, and a custom process change
 * reloads CustomProcesses from the settings. The commands toggle one process, bring up or create
 * the main Launchers window, close it, and shut the application down. Each command property
 * returns a new DelegateCommand on every read.
 */
using System.Collections.Generic;
using System.Windows.Input;

using Launcher.Dialogs;

using System.ComponentModel;
using System.Windows;

using Launcher.ProcessConfigurations;

// capture commands from tray icon
namespace Launcher.Models
{
    internal class TrayIconViewModel : INotifyPropertyChanged
    {
        private ProcessConfiguration[] modeProcesses;
        private List<CustomProcessConfiguration> customProcesses;


        /// <summary>
        /// All mode configs in the currently selected mode.
        /// </summary>
        public ProcessConfiguration[] ModeProcesses
        {
            get => modeProcesses;
            set
            {
                modeProcesses = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// All custom configs the user defined in launchers.
        /// </summary>
        public List<CustomProcessConfiguration> CustomProcesses
        {
            get => customProcesses;
            set
            {
                customProcesses = value;
                OnPropertyChanged();
            }
        }

        public TrayIconViewModel()
        {
            // While these handlers stay attached, the settings singleton holds a reference to this
            // instance through them.
            CustomLauncherSettings.Singleton.LauncherModeChanged += OnLauncherModeChanged;
            CustomLauncherSettings.Singleton.CustomProcessesChanged += OnCustomProcessesChanged;
            // Each read of the settings property calls PreCheckJson on the custom launcher file
            // again.
            CustomProcesses = CustomLauncherSettings.Singleton.CustomProcesses;
            UpdateModeProcesses();
        }

        ~TrayIconViewModel()
        {
            CustomLauncherSettings.Singleton.LauncherModeChanged -= OnLauncherModeChanged;
            CustomLauncherSettings.Singleton.CustomProcessesChanged -= OnCustomProcessesChanged;
        }

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        private void OnLauncherModeChanged(object sender, System.EventArgs e)
        {
            UpdateModeProcesses();
        }

        private void OnCustomProcessesChanged(object sender, System.EventArgs e)
        {
            CustomProcesses = CustomLauncherSettings.Singleton.CustomProcesses;
        }
        private void UpdateModeProcesses()
        {
            // The resource is an array holding one ProcessConfiguration[] per launcher mode;
            // FindResource throws if the key cannot be found.
            var options = (System.Array)Application.Current.FindResource("ModeConfigurations");
            // An out of range mode is reset to Cave so the array lookup below stays in bounds.
            if (CustomLauncherSettings.Singleton.LauncherMode < 0 || (int)CustomLauncherSettings.Singleton.LauncherMode > options.Length - 1)
            {
                CustomLauncherSettings.Singleton.LauncherMode = LauncherMode.Cave;
            }
            // Example: a mode value of 2 selects the third element of the resource array.
            ModeProcesses = (ProcessConfiguration[])options.GetValue((int)CustomLauncherSettings.Singleton.LauncherMode);
        }

        public ICommand ToggleProcess
        {
            get
            {
                // Always executable. The parameter must be a non-null ProcessConfiguration, or the
                // cast or call throws.
                return new DelegateCommand
                {
                    CanExecuteFunc = () => { return true; },
                    CommandAction = (param) => {
                        ((ProcessConfiguration)param).ToggleApplication();
                    }
                };
            }
        }

        public ICommand ShowWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => { return true; },
                    CommandAction = (param) =>
                    {
                        Launchers window;
                        // A new Launchers window is created and made the main window when there is
                        // none, or when the main window is of another type.
                        if (Application.Current.MainWindow == null || !(Application.Current.MainWindow is Launchers))
                        {
                            window = new Launchers();
                            Application.Current.MainWindow = window;
                            window.Show();
                        }
                        else
                        {
                            window = (Launchers)Application.Current.MainWindow;

                            window.Show();

                            // Show alone does not restore a minimized window, so its state is set
                            // back to Normal.
                            if (window.WindowState == WindowState.Minimized)
                            {
                                window.WindowState = WindowState.Normal;
                            }
                        }
                        // Making the window topmost while activating it brings it in front of
                        // other applications; the normal stacking order then resumes.
                        window.Topmost = true;
                        window.Activate();
                        window.Topmost = false;
                        window.Focus();
                        window.ActivateConfigWindow();
                    }
                };
            }
        }
        public ICommand HideWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = (param) =>
                    {
                        // Closes the main window. CanExecute keeps this command unavailable while
                        // there is no main window.
                        Application.Current.MainWindow.Close();
                    },
                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand { CommandAction = (param) => Application.Current.Shutdown(), };
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
