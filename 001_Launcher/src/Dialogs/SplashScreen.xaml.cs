using System;
using System.Threading;
using System.Windows;

namespace Launcher.Dialogs
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
            
            // Start a timer to close the splash screen after a certain amount of time
            Timer timer = null;
            // This is a one-shot timer: a 2000 ms delay with period -1. The callback runs on a
            // thread-pool thread and disposes the timer itself.
            timer = new Timer(obj =>
            {
                CloseWindow();
                timer.Dispose();
            }, null, 2000, -1);
        }

        private void CloseWindow()
        {
            // Close must run on the UI thread, so it is marshalled through the Dispatcher.
            Dispatcher.BeginInvoke((Action)(() => Close()));
        }
    }
}
