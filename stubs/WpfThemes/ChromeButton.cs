// Stand-in for the maker's WPF theme library: a plain button for window chrome.
using System.Windows.Controls;

namespace WpfThemes.Components
{
    /// <summary>A button for a window's title bar.</summary>
    public class ChromeButton : Button
    {
    }
}
