// Stand-in for the colour picker control library: a swatch button that opens the Windows Forms
// colour dialog and keeps the chosen colour in SelectedColor.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorPicker
{
    public class PortableColorPicker : Button
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(PortableColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PortableColorPicker)d).Background = new SolidColorBrush((Color)e.NewValue)));

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public PortableColorPicker()
        {
            MinWidth = 40;
            MinHeight = 20;
            Background = new SolidColorBrush(SelectedColor);
        }

        protected override void OnClick()
        {
            base.OnClick();
            using (var dialog = new System.Windows.Forms.ColorDialog { FullOpen = true })
            {
                // This stub loses alpha: it passes only R, G and B to the Windows Forms dialog and
                // sets an opaque colour, unlike the library's picker, which can edit alpha.
                dialog.Color = System.Drawing.Color.FromArgb(SelectedColor.R, SelectedColor.G, SelectedColor.B);
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedColor = Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B);
                }
            }
        }
    }
}
