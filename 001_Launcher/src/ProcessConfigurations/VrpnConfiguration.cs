/*
 * Describes the VRPN server as a process configuration. Its file name and arguments are read from
 * the launcher settings singleton each time they are accessed. The settings command opens a
 * VrpnSelection dialog modally and raises VrpnSettingsOpened with true before it and false after
 * it closes.
 */
using System;
using System.Windows;
using Launcher.Models;
using Launcher.Dialogs;
using System.Windows.Input;

namespace Launcher.ProcessConfigurations
{
    public class VrpnConfiguration : ProcessConfiguration
    {
        public int? Port { get; set; } = 3883;
        public string TranslatorConfig { get; set; }
        public string VrpnServerConfig { get; set; }
        public override string Filename => CustomLauncherSettings.Singleton.VrpnServerFilename;

        public override string Arguments => CustomLauncherSettings.Singleton.VrpnServerArgs;

        public static event EventHandler<VrpnSettingsOpenedEventArgs> VrpnSettingsOpened;
        /// <summary>
        /// Each access to this property returns a new DelegateCommand, which can always execute.
        /// </summary>
        public override ICommand SettingsCommand => new DelegateCommand
        {
            CommandAction = (param) =>
            {
                VrpnSelection selectWindow = new VrpnSelection();
                VrpnSettingsOpened?.Invoke(this, new VrpnSettingsOpenedEventArgs(true));
                selectWindow.ShowDialog();
                VrpnSettingsOpened?.Invoke(this, new VrpnSettingsOpenedEventArgs(false));
            },
            CanExecuteFunc = () => true
        };
    }

    public class VrpnSettingsOpenedEventArgs
    {
        public VrpnSettingsOpenedEventArgs(bool isOpened)
        {
            IsOpened = isOpened;
        }

        public bool IsOpened { get; set; }
    }
}
