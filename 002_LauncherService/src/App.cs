/*
 * Installs process-wide logging for unhandled and unobserved task exceptions before any App
 * instance exists. On startup it passes the full command line to DiscoveryService.Init, which
 * starts the network listeners.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Launcher.Models;

namespace LauncherService
{
    public partial class App : Application
    {
        static App()
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionTrapper;
            TaskScheduler.UnobservedTaskException += UnobservedTaskExceptionTrapper;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // GetCommandLineArgs puts the program path at index 0, which ParseArgs skips by
            // starting at 1.
            DiscoveryService.Init(Environment.GetCommandLineArgs());
        }

        private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
        {
            Utils.Log($"Unhandled exception: {e.ExceptionObject}");
        }

        private static void UnobservedTaskExceptionTrapper(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // An aggregate holding one exception logs only that exception. Several are logged one
            // by one, and an empty aggregate logs the aggregate itself.
            if (e.Exception.InnerExceptions.Count == 1)
            {
                var inner = e.Exception.InnerException;
                Utils.Log(inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace);
                return;
            }

            if (e.Exception.InnerExceptions.Count > 0)
            {
                foreach (var exception in e.Exception.InnerExceptions)
                {
                    Utils.Log(exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
                }
            }
            else
            {
                Utils.Log($"Unexpected exception: {e.Exception.GetType().Name}: {e.Exception}");
            }
        }
    }
}
