/*
 * Lets the user pick the launcher mode from two fixed choices, each shown with an image and a
 * label. The constructor starts Mode from the stored setting. The selection event handler writes
 * the new mode to the shared settings singleton as soon as it fires, so Continue only needs to
 * close the window. Choosing headset mode also rewrites every client instance's output mode.
 */
using Launcher.Models;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Launcher.Dialogs
{
    public class ModeModel
    {
        public ImageSource Image { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// Interaktionslogik für ModeSelection.xaml
    /// </summary>
    public partial class ModeSelection : Window
    {
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode), typeof(LauncherMode),
          typeof(ModeSelection), new PropertyMetadata());

        /// <summary>
        /// Gets or sets the selected launcher mode
        /// </summary>
        public LauncherMode Mode
        {
            get => (LauncherMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>
        /// Fixed order: the SteamVR headset entry comes first and the VRPN wall or CAVE entry
        /// second. Both images are loaded from the Launcher assembly's resources through pack URIs
        /// each time a window is created.
        /// </summary>
        public ModeModel[] AvailableModes { get; set; } = new ModeModel[] {
            new ModeModel()
            {
                Image = new BitmapImage(new Uri("pack://application:,,,/Launcher;component/Resources/VivePro.png")),
                Name = "SteamVR (HMD)"
            },
            new ModeModel()
            {
                Image = new BitmapImage(new Uri("pack://application:,,,/Launcher;component/Resources/Cave.png")),
                Name = "VRPN (Powerwall / CAVE)"
            }
        };

        public ModeSelection()
        {
            InitializeComponent();
            // Starts from the stored mode so the dialog shows the current choice instead of the
            // enum's default.
            Mode = CustomLauncherSettings.Singleton.LauncherMode;
        }

        private void Continue(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ModeSelected(object sender, Launcher.Components.LauncherModeSelectedEventArgs e)
        {
            // The mode is stored before the headset check, so it is written for either choice.
            CustomLauncherSettings.Singleton.LauncherMode = e.SelectedMode;
            // Switching to headset mode resets every instance's output mode to SteamVR and saves each
            // one, so no instance keeps a projection-wall output.
            if (e.SelectedMode == LauncherMode.HMD)
            {
                foreach(ClientInstanceSettings setting in CustomLauncherSettings.Singleton.InstanceSettings)
                {
                    setting.OutputMode = (int)Output_Type.HMD_STEAMVR;
                    setting.Save();
                }
            }
        }
    }
}
