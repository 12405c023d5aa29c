/*
 * Lists the commands the launcher's connection code can name.
 */
namespace Launcher.Connection
{
    public enum Command
    {
        StartClient, StopClient, SaveSettings, LoadSettings, Discovery, ClientClosed, ChangeNIC, ShowMonitorId
    }
}
