/*
 * Shows and edits five hotkeys held in KeyboardMemory through dependency properties that the
 * markup binds to. The constructor copies the stored keys into the properties, and each property
 * setter writes the key straight back to KeyboardMemory. Key event handlers assign the pressed
 * key, so KeyboardMemory changes at once and Save only asks it to persist. KeyConverter turns a
 * Key into its name for display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Launcher.Models;

namespace Launcher.Components.Settings
{
    /// <summary>
    /// Логика взаимодействия для KeyboardSettings.xaml
    /// </summary>
    public partial class KeyboardSettings : UserControl, ISaveable
    {
        public static readonly DependencyProperty ControlPanelProperty = DependencyProperty.Register("ControlPanel", typeof(Key), typeof(KeyboardSettings), new PropertyMetadata());
        public static readonly DependencyProperty FocusNextProperty    = DependencyProperty.Register("FocusNext", typeof(Key), typeof(KeyboardSettings), new PropertyMetadata());
        public static readonly DependencyProperty FocusPrevProperty    = DependencyProperty.Register("FocusPrev", typeof(Key), typeof(KeyboardSettings), new PropertyMetadata());
        public static readonly DependencyProperty IncreaseProperty     = DependencyProperty.Register("Increase", typeof(Key), typeof(KeyboardSettings), new PropertyMetadata());
        public static readonly DependencyProperty DecreaseProperty     = DependencyProperty.Register("Decrease", typeof(Key), typeof(KeyboardSettings), new PropertyMetadata());

        /// <summary>
        /// KeyboardMemory updates only when this CLR wrapper runs; a binding or a direct SetValue
        /// call changes the dependency property without reaching the setter.
        /// </summary>
        public Key ControlPanel
        {
            get => (Key)GetValue(ControlPanelProperty);
            set
            {
                SetValue(ControlPanelProperty, value);
                KeyboardMemory.ControlPanel = value;
            }
        }

        public Key FocusNext
        {
            get => (Key) GetValue(FocusNextProperty);
            set
            {
                SetValue(FocusNextProperty, value);
                KeyboardMemory.NextField = value;
            }
        }


        public Key FocusPrev
        {
            get => (Key) GetValue(FocusPrevProperty);
            set
            {
                SetValue(FocusPrevProperty, value);
                KeyboardMemory.PrevField = value;
            }
        }

        public Key Increase
        {
            get => (Key) GetValue(IncreaseProperty);
            set
            {
                SetValue(IncreaseProperty, value);
                KeyboardMemory.IncreaseValue = value;
            }
        }

        public Key Decrease
        {
            get => (Key) GetValue(DecreaseProperty);
            set
            {
                SetValue(DecreaseProperty, value);
                KeyboardMemory.DecreaseValue = value;
            }
        }

        public KeyboardSettings()
        {
            Utils.Log($"Initializing {GetType().Name}...");
            InitializeComponent();
            Utils.Log($"{GetType().Name} initialized!");
            // Each assignment goes through a wrapper, so KeyboardMemory gets back the value it
            // already held and the fields start out showing the current hotkeys.
            ControlPanel = KeyboardMemory.ControlPanel;
            FocusNext = KeyboardMemory.NextField;
            FocusPrev = KeyboardMemory.PrevField;
            Increase = KeyboardMemory.IncreaseValue;
            Decrease = KeyboardMemory.DecreaseValue;
            DataContext = this;
        }
        /// <summary>
        /// Each handler stores the key the event reports; pressing F1 makes both ControlPanel and
        /// KeyboardMemory.ControlPanel Key.F1, while a key pressed with Alt arrives as Key.System
        /// and is stored as that.
        /// </summary>
        private void SetControlPanel(object sender, KeyEventArgs e) => ControlPanel = e.Key;
        private void SetFocusNext(object sender, KeyEventArgs e) => FocusNext = e.Key;
        private void SetFocusPrev(object sender, KeyEventArgs e) => FocusPrev = e.Key;
        private void SetIncrease(object sender, KeyEventArgs e) => Increase = e.Key;
        private void SetDecrease(object sender, KeyEventArgs e) => Decrease = e.Key;
        /// <summary>
        /// Returns true in every case; the values were already written to KeyboardMemory when each
        /// key was pressed.
        /// </summary>
        public bool Save()
        {
            KeyboardMemory.SaveHotkeys();
            return true;
        }
    }
    /// <summary>
    /// Works in one direction only: Convert casts the value to Key and returns its name, such as
    /// "F1", while ConvertBack throws NotSupportedException.
    /// </summary>
    public class KeyConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => ((Key) value).ToString();
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
}
