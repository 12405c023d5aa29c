// Stand-in for the maker's WPF theme library: the button sets that its message box offers.
using System.Collections.Generic;
using System.Windows.Forms;

namespace WpfThemes.Components.MessageBox
{
    /// <summary>The buttons of a message box, in order, each with the answer it gives.</summary>
    public interface IMessageBoxButtons
    {
        IEnumerable<KeyValuePair<string, DialogResult>> Buttons { get; }
    }

    /// <summary>Yes, No and Once, where Once answers Ignore.</summary>
    public class YesNoOnceButtons : IMessageBoxButtons
    {
        public IEnumerable<KeyValuePair<string, DialogResult>> Buttons => new[]
        {
            new KeyValuePair<string, DialogResult>("Yes", DialogResult.Yes),
            new KeyValuePair<string, DialogResult>("No", DialogResult.No),
            new KeyValuePair<string, DialogResult>("Once", DialogResult.Ignore),
        };
    }
}
