namespace Launcher.ProcessConfigurations
{
    /// <summary>
    /// A program that the user added, with its own Name, Filename and Arguments, kept in
    /// CustomLaunchers.json.
    /// </summary>
    public class CustomProcessConfiguration : ProcessConfiguration
    {
    }
}
