/*
 * Displays the EULA in a window: the constructor writes an RTF resource string into an in-memory
 * stream and loads it into the rich text box, while two hyperlink handlers, for mouse and routed
 * events, start a process on the link's URI.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ObtaVio.Properties;

namespace ObtaVio.Sources.Dialogs
{
    /// <summary>
    /// Interakční logika pro EULA.xaml
    /// </summary>
    public partial class EULA : Window
    {
        public EULA()
        {
            InitializeComponent();

            TextRange range = new TextRange(eulaBox.Document.ContentStart, eulaBox.Document.ContentEnd);
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(ObtaVio.Properties.Resources.EULA_obtaVio);
            writer.Flush();
            // Rewinds the stream after writing so Load reads the RTF from its start.
            stream.Position = 0;
            range.Load(stream, DataFormats.Rtf);
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            // Resolves to the parameterless Window.Close, not this handler, so it does not
            // recurse.
            Close();
        }

        private void GoToLink(object sender, MouseButtonEventArgs e)
        {
            Process.Start(((Hyperlink)sender).NavigateUri.ToString());
        }

        private void GoToLink(object sender, RoutedEventArgs e)
        {
            Process.Start(((Hyperlink)sender).NavigateUri.ToString());
        }
    }
}
