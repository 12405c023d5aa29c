/*
 * Provides a selectable image tile that shows its checked state by swapping its background brush
 * and reports the chosen launcher mode to listeners. A set of dependency properties carries what
 * the hosting view binds: image, label, background, check state, grouping, command and index. When
 * OnChecked runs, it applies the shared highlight brush and raises Checked with SelectionIndex
 * cast to LauncherMode. OnLayoutUpdated sets the background back to transparent whenever Radio is
 * no longer checked. The highlight brush is loaded once, in the static constructor, from an
 * application resource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using Launcher.Models;

namespace Launcher.Components
{
    /// <summary>
    /// Payload of the Checked event, holding the mode derived from the tile's SelectionIndex.
    /// </summary>
    public class LauncherModeSelectedEventArgs
    {
        public LauncherMode SelectedMode { get; set; }
    }

    /// <summary>
    /// Interaction logic for ImageSelection.xaml
    /// </summary>
    public partial class ImageSelection : UserControl
    {
        #region Fields

        public static readonly DependencyProperty SelectionImageProperty = DependencyProperty.Register(
            "SelectionImage",
            typeof(ImageSource),
            typeof(ImageSelection),
            new PropertyMetadata(new BitmapImage())
        );

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(ImageSelection),
            new PropertyMetadata("Some label")
        );

        /// <summary>
        /// The default background has alpha 0, the same as uncheckedBrush, so an unchecked tile
        /// shows no fill.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            "BackgroundColor",
            typeof(SolidColorBrush),
            typeof(ImageSelection),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0, 0, 0, 255)))
        );
        /// <summary>
        /// Static field initializers run before the static constructor body, which replaces this
        /// value, so instances never see this inline brush.
        /// </summary>
        private static readonly SolidColorBrush checkedBrush = new SolidColorBrush(Color.FromArgb(32, 0, 0, 255));
        private static readonly SolidColorBrush uncheckedBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 255));

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked",
            typeof(bool),
            typeof(ImageSelection),
            new PropertyMetadata()
        );

        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
            "GroupName",
            typeof(string),
            typeof(ImageSelection),
            new PropertyMetadata()
        );

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(ImageSelection),
            new PropertyMetadata()
        );

        /// <summary>
        /// Converted to LauncherMode when the tile is checked, so it must equal the numeric value
        /// of the intended enum member.
        /// </summary>
        public static readonly DependencyProperty SelectionIndexProperty = DependencyProperty.Register(
            "SelectionIndex",
            typeof(int),
            typeof(ImageSelection),
            new PropertyMetadata()
        );

        #endregion



        #region Properties

        public ImageSource SelectionImage
        {
            get
            {
                return (ImageSource)GetValue(SelectionImageProperty);
            }
            set
            {
                SetValue(SelectionImageProperty, value);
            }
        }

        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }
            set
            {
                SetValue(LabelProperty, value);
            }
        }

        public SolidColorBrush BackgroundColor
        {
            get
            {
                return (SolidColorBrush)GetValue(BackgroundColorProperty);
            }
            set
            {
                SetValue(BackgroundColorProperty, value);
            }
        }

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        public string GroupName
        {
            get
            {
                return (string)GetValue(GroupNameProperty);
            }
            set
            {
                SetValue(GroupNameProperty, value);
            }
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public int SelectionIndex
        {
            get
            {
                return (int)GetValue(SelectionIndexProperty);
            }
            set
            {
                SetValue(SelectionIndexProperty, value);
            }
        }

        /// <summary>
        /// Raised only from OnChecked; losing the check does not raise it.
        /// </summary>
        public event EventHandler<LauncherModeSelectedEventArgs> Checked;

        #endregion



        #region Constructors

        static ImageSelection()
        {
            // Runs once, before the type is first used. FindResource throws when the key cannot be
            // found, and an exception here makes every later use of the type fail.
            checkedBrush = (SolidColorBrush)Application.Current.FindResource("HighlightBrush.Light");
        }

        public ImageSelection()
        {
            InitializeComponent();

            // IsChecked is read right after InitializeComponent, so only a value already in place
            // at that moment (false by default) applies the highlight; later changes go through
            // OnChecked and OnLayoutUpdated.
            if (IsChecked) 
            {
                BackgroundColor = checkedBrush;
            }
        }

        private void OnChecked(object sender, RoutedEventArgs e)
        {
            BackgroundColor = checkedBrush;
            // The enum cast does no validation: a SelectionIndex of 2 yields the LauncherMode
            // value 2 whether or not a member has that value.
            Checked?.Invoke(this, new LauncherModeSelectedEventArgs { SelectedMode = (LauncherMode) SelectionIndex });
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Radio.IsChecked is a nullable bool, and GetValueOrDefault treats null as unchecked.
            // Because this runs on every layout pass, the highlight is cleared after the radio
            // button loses its check, without a separate unchecked handler.
            if (!Radio.IsChecked.GetValueOrDefault())
            {
                BackgroundColor = uncheckedBrush;
            }
        }

        #endregion
    }
}
