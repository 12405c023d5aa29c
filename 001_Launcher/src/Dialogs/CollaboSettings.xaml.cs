using Launcher.Models;
using System.Windows;

namespace Launcher.Dialogs
{
    /// <summary>
    /// Interaktionslogik für CollaboSettings.xaml
    /// </summary>
    public partial class CollaboSettings : Window
    {
       

        /// <summary>
        /// Defaults to the loopback address until the constructor copies the saved address from the
        /// launcher settings.
        /// </summary>
        public static readonly DependencyProperty RemoteIPProperty = DependencyProperty.Register(nameof(RemoteIP), typeof(string),
         typeof(CollaboSettings), new PropertyMetadata("127.0.0.1"));

        /// <summary>
        /// Gets or sets the address of the collaboration server
        /// </summary>
        public string RemoteIP
        {
            get => (string)GetValue(RemoteIPProperty);
            set => SetValue(RemoteIPProperty, value);
        }

        /// <summary>
        /// The metadata default, the collaboration sending port, is replaced in the constructor by the stored port, so it
        /// only shows before that runs.
        /// </summary>
        public static readonly DependencyProperty RemotePortProperty = DependencyProperty.Register(nameof(RemotePort), typeof(int),
         typeof(CollaboSettings), new PropertyMetadata(Ports.CollaboSendingPort));

        /// <summary>
        /// Gets or sets the port of the collaboration server
        /// </summary>
        public int RemotePort
        {
            get => (int)GetValue(RemotePortProperty);
            set => SetValue(RemotePortProperty, value);
        }

        public CollaboSettings()
        {
            InitializeComponent();
            // Values are copied into the dialog first, so edits stay local until Save writes them
            // back; closing without saving leaves the settings untouched.
            RemoteIP = CustomLauncherSettings.Singleton.CollaboIP;
            RemotePort = CustomLauncherSettings.Singleton.CollaboPort;
            // Set after the properties are filled so the bindings read the loaded values.
            DataContext = this;
        }

        /// <summary>
        /// Port text that fails to convert to an int never reaches RemotePort, so the last valid
        /// number is what gets saved.
        /// </summary>
        private void Save(object sender, RoutedEventArgs e)
        {
            CustomLauncherSettings.Singleton.CollaboIP = RemoteIP;
            CustomLauncherSettings.Singleton.CollaboPort = RemotePort;
            Close();
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
