/*
 * Holds one program's name, path and arguments and starts or closes it through ToggleCommand,
 * raising PropertyChanged so that bound views follow Name and IsRunning. The process's Exited
 * event clears IsRunning, so a program that is closed outside the launcher also shows as stopped.
 * Subclasses override Filename, Arguments, SettingsCommand or ToggleApplication. Of this class's
 * properties, only Name, Filename and Arguments are written to JSON.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Launcher.Models;
using Newtonsoft.Json;

namespace Launcher.ProcessConfigurations
{
    /// <summary>
    /// A program that the launcher starts and closes. IsRunning stays true until the process
    /// exits.
    /// </summary>
    public class ProcessConfiguration : INotifyPropertyChanged
    {
        private string name;
        private bool isRunning;
        private Process process;

        public string Name
        {
            get => name;
            set { name = value; OnPropertyChanged(); }
        }

        public virtual string Filename { get; set; }

        public virtual string Arguments { get; set; }

        /// <summary>Opens this process's settings; null when it has none.</summary>
        [JsonIgnore]
        public virtual ICommand SettingsCommand => null;

        [JsonIgnore]
        public bool IsRunning
        {
            get => isRunning;
            protected set { isRunning = value; OnPropertyChanged(); }
        }

        [JsonIgnore]
        public ICommand ToggleCommand => new DelegateCommand { CommandAction = (param) => ToggleApplication() };

        /// <summary>Starts the process, or closes it when it runs.</summary>
        public virtual void ToggleApplication()
        {
            if (IsRunning)
            {
                // CloseMainWindow only asks the program to close, and it returns false when there
                // is no main window to ask; only then is the process killed. IsRunning is not
                // cleared here; the Exited handler clears it once the process has ended.
                if (!process.CloseMainWindow())
                {
                    process.Kill();
                }
                return;
            }

            try
            {
                Utils.Log($"Starting {Name}: {Filename} {Arguments}");
                // Exited fires only because EnableRaisingEvents is set. A null Arguments is passed
                // as an empty string.
                process = new Process { StartInfo = new ProcessStartInfo(Filename, Arguments ?? ""), EnableRaisingEvents = true };
                process.Exited += (sender, e) => IsRunning = false;
                process.Start();
                // IsRunning is set only after Start returns. If Start throws, for example on a
                // missing file, IsRunning stays false and the error is logged and shown.
                IsRunning = true;
            }
            catch (Exception e)
            {
                Utils.Log($"Couldn't start {Name} from {Filename}: {e.Message}");
                WpfThemes.Dialogs.MessageBox.Show($"Couldn't start {Name} from {Filename}: {e.Message}");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
