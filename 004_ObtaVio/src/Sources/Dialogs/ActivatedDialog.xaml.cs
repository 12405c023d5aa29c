using System.Windows;

namespace ObtaVio.Sources.Dialogs
{
    /// <summary>
    /// A message with OK, and optionally Cancel and Activate. OK and Activate answer true, Cancel
    /// answers false.
    /// </summary>
    public partial class ActivatedDialog : Window
    {
        public ActivatedDialog()
        {
            InitializeComponent();
        }

        public string Titel
        {
            get => Title;
            set => Title = value;
        }

        public bool HasOk
        {
            get => mOk.Visibility == Visibility.Visible;
            set => mOk.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool HasCancel
        {
            get => mCancel.Visibility == Visibility.Visible;
            set => mCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool HasActivation
        {
            get => mActivation.Visibility == Visibility.Visible;
            set => mActivation.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// With no args the text is shown verbatim, so braces in it do not break string.Format.
        /// </summary>
        public void Print(string format, params object[] args)
        {
            mMessage.Text = args == null || args.Length < 1 ? format : string.Format(format, args);
        }

        private void Confirm(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
