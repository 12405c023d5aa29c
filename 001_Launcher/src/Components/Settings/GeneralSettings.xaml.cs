/*
 * Builds the general settings panel from its markup, logging before and after initialization, then
 * makes the control the binding source for its own markup.
 */
using System.Windows;
using System.Windows.Controls;
using Launcher.Models;

namespace Launcher.Components.Settings
{
    /// <summary>
    /// Логика взаимодействия для GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : UserControl
    {
        public GeneralSettings()
        {
            Utils.Log($"Initializing {GetType().Name}...");
            InitializeComponent();
            Utils.Log($"{GetType().Name} initialized!");
            // Set after InitializeComponent, so bindings created from the markup resolve against
            // this control.
            DataContext = this;
        }
        private void SaveSettings(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
