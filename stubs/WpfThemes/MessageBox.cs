// Stand-in for the maker's WPF theme library: a modal WPF message box that shows its text and
// buttons and returns the button pressed.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfThemes.Components.MessageBox;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace WpfThemes.Dialogs
{
    public static class MessageBox
    {
        public static DialogResult Show(string text) => Show(text, "", MessageBoxButtons.OK);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            var answers = new Dictionary<MessageBoxButtons, DialogResult[]>
            {
                { MessageBoxButtons.OK, new[] { DialogResult.OK } },
                { MessageBoxButtons.YesNoCancel, new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel } },
                { MessageBoxButtons.YesNo, new[] { DialogResult.Yes, DialogResult.No } },
            };
            return Show(text, caption, answers[buttons].Select(a => new KeyValuePair<string, DialogResult>(a.ToString(), a)), null);
        }

        public static DialogResult Show(string text, string caption, IMessageBoxButtons buttons, string footer)
            => Show(text, caption, buttons.Buttons, footer);

        /// <summary>Closing the window without a button answers Cancel.</summary>
        private static DialogResult Show(string text, string caption, IEnumerable<KeyValuePair<string, DialogResult>> buttons, string footer)
        {
            DialogResult result = DialogResult.Cancel;
            var window = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 600,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            var buttonRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var button in buttons)
            {
                var control = new Button { Content = button.Key, MinWidth = 75, Margin = new Thickness(5, 0, 0, 0) };
                control.Click += (s, e) => { result = button.Value; window.Close(); };
                buttonRow.Children.Add(control);
            }
            var content = new StackPanel { Margin = new Thickness(15) };
            content.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 15) });
            if (!string.IsNullOrEmpty(footer))
            {
                content.Children.Add(new TextBlock { Text = footer, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 15) });
            }
            content.Children.Add(buttonRow);
            window.Content = content;
            window.ShowDialog();
            return result;
        }
    }
}
