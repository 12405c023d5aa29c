/*
 * Dialog offering a GPU configuration guide: Yes opens a PDF through the shell and then closes, No
 * just closes. ShowButtons and ShowCloser are dependency properties for its XAML, and assigning
 * ShowCloser in code also sets ShowButtons to the opposite value.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using WpfThemes.Dialogs;
using Launcher.Connection;
using Launcher.Models;
using MessageBox = WpfThemes.Dialogs.MessageBox;

namespace Launcher.Dialogs
{
    /// <summary>
    /// Interaction logic for GpuSelection.xaml
    /// </summary>
    public partial class GpuSelection : Window
    {
        public static readonly DependencyProperty ShowButtonsProperty =
            DependencyProperty.Register("ShowButtons", typeof(bool), typeof(GpuSelection),
                new PropertyMetadata(true));

        public bool ShowButtons
        {
            get => (bool)GetValue(ShowButtonsProperty);
            set => SetValue(ShowButtonsProperty, value);
        }

        public static readonly DependencyProperty ShowCloserProperty =
            DependencyProperty.Register("ShowCloser", typeof(bool), typeof(GpuSelection),
                new PropertyMetadata(false));

        public bool ShowCloser
        {
            get => (bool)GetValue(ShowCloserProperty);
            set
            {
                // Only assignments through this CLR property keep the two flags opposite;
                // bindings, styles and XAML attributes write the dependency property directly and
                // skip this line.
                ShowButtons = !value;
                SetValue(ShowCloserProperty, value);
            }
        }

        public GpuSelection()
        {
            InitializeComponent();
        }

        private void Yes(object sender, RoutedEventArgs e)
        {
            // A relative path, resolved against the process's current working directory.
            string manualPath = "..\\Documents\\obtaVio GPU Configuration Guide.pdf";
            try
            {
                // Process.Start hands the document to the shell's default viewer; a missing file
                // raises Win32Exception, which is reported in a message box, and the dialog closes
                // either way.
                Process.Start(manualPath);
            }
            catch (Win32Exception)
            {
                MessageBox.Show($"Couldn't find manual file for NVidia Quadro setup in {manualPath}");
            }

            Close();
        }

        private void No(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
