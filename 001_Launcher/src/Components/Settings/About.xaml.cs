/*
 * Settings page that shows system information and offers a manual and two videos. The page binds
 * to itself and creates SystemInfo lazily on first render if none was assigned. Each link or
 * document is opened through Run. The page has nothing to persist, so Save always succeeds.
 */
using System.Diagnostics;
using System;
using System.Windows;
using System.Windows.Controls;
using Launcher.Models;

using WpfThemes.Dialogs;

namespace Launcher.Components.Settings
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl, ISaveable
    {
        public static readonly DependencyProperty SystemInfoProperty = DependencyProperty.Register(
            "SystemInfo",
            typeof(SystemInfo),
            typeof(About),
            new PropertyMetadata(null)
        );

        public SystemInfo SystemInfo 
        { 
            get => (SystemInfo) GetValue(SystemInfoProperty); 
            set => SetValue(SystemInfoProperty, value);
        }



        #region Constructors

        /// <summary>
        /// SystemInfo is created only when no value was supplied, so a value the host sets before
        /// rendering is kept.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            if (SystemInfo == null)
            {
                SystemInfo = new SystemInfo();
            }
        }

        public About()
        {
            Utils.Log($"Initializing {GetType().Name}...");
            InitializeComponent();
            Utils.Log(GetType().Name + " initialized!");

            DataContext = this;
        }

        #endregion

        #region GUI functions

        private void OpenHmdGuide(object sender, RoutedEventArgs e)
        {
            // This is a relative path, resolved against the process's current working directory.
            Run("..\\Documents\\moreViz Manual.pdf");
        }

        private void OpenHmdVideo(object sender, RoutedEventArgs e)
        {
            Run("https://youtu.be/I5wxfp3DdYU");
        }

        private void OpenVrpnVideo(object sender, RoutedEventArgs e)
        {
            Run("https://youtu.be/2qqdSLtgV5U");
        }

        private void Run(string path)
        {
            var openFile = new ProcessStartInfo
            {
                FileName = path,
            };

            Process runFile = new Process
            {
                StartInfo = openFile,
            };

            // Any exception from Start is caught and reported in a message box instead of
            // propagating; the Process is disposed either way.
            try
            {
                runFile.Start();
            }
            catch (Exception)
            {
                WpfThemes.Dialogs.MessageBox.Show("Couldn't open document or link: " + path);
            }
            runFile.Dispose();
        }

        #endregion



        public bool Save()
        {
            return true;
        }
    }
}
