using System.Windows.Input;
using Launcher.Dialogs;
using Launcher.Models;

namespace Launcher.ProcessConfigurations
{
    /// <summary>
    /// A moreViz client that joins a collaboration session, with its own collabo ini file.
    /// </summary>
    public class CollaborationConfiguration : ProcessConfiguration
    {
        public override string Filename => Utils.GetAssemblyPath(@"..\Client\moreViz.exe");

        public override string Arguments => $"-i \"{Utils.GetSettingsPath("lorvoVel_collabo.ini")}\"";

        public override ICommand SettingsCommand => new DelegateCommand { CommandAction = (param) => new CollaboSettings().ShowDialog() };

        /// <summary>Before a start, the output choice is offered while ShowOutputDialog is set.</summary>
        public override void ToggleApplication()
        {
            if (!IsRunning && CustomLauncherSettings.Singleton.ShowOutputDialog)
            {
                new QuickOutputTypeConfig().ShowDialog();
            }
            base.ToggleApplication();
        }
    }
}
