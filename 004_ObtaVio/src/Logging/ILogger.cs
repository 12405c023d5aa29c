/*
 * Defines a one-method contract through which log entries are written.
 */
namespace ObtaVio.Logging
{
    interface ILogger
    {
        void Write(LogEntry entry);
    }
}
