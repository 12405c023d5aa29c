using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using H.NotifyIcon;
using Launcher.Connection;
using Launcher.Dialogs;
using Launcher.Models;
using Obtavio.Licensing;
using Attribute = Obtavio.Licensing.Attribute;

namespace Launcher
{
    /// <summary>
    /// The tray program: after the first-run choices it listens for the services, looks for them
    /// once a second and shows the tray icon and the launcher window.
    /// </summary>
    public partial class App : Application
    {
        private const string CompanyName = "obtaVio";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new Dialogs.SplashScreen().Show();

            if (CustomLauncherSettings.Singleton.LauncherMode == LauncherMode.None)
            {
                new ModeSelection().ShowDialog();
                if (CustomLauncherSettings.Singleton.LauncherMode == LauncherMode.Cave)
                {
                    new GpuSelection().ShowDialog();
                }
            }

            TcpConnection.StartListener();
            Task.Run(async () =>
            {
                while (true)
                {
                    await IPDiscovery.Singleton.PingServices();
                    await Task.Delay(1000);
                }
            }).FailFastOnException();

            ((TaskbarIcon)FindResource("TrayIcon")).ForceCreate(false);
            MainWindow = new Launchers();
            MainWindow.Show();
        }

        /// <summary>
        /// True when a valid installed product of the company carries the attribute.
        /// </summary>
        public static bool IsLicenseAvailable(Attribute attribute)
        {
            return LicenseManager.GetInstalledProducts(CompanyName)
                .Any(product => product.State == LicenseState.Valid && product.Attributes.Any(a => a.Id == attribute.Id));
        }
    }
}
