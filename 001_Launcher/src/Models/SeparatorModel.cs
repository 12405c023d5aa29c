namespace Launcher.Models
{
    /// <summary>
    /// Used to visualize separation in the ComboBox
    /// </summary>
    public class SeparatorModel
    {
        /// <summary>
        /// Carries no data; only its type is used to mark a separator.
        /// </summary>
        public SeparatorModel() { }
    }
}
