/*
 * Contract for sinks that take one log entry string at a time.
 */
namespace Installer.InstallTools.Internationalization
{
    public interface ILogger
    {
        void Write(string logEntry);
    }
}
