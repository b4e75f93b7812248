using System;
using Installer.InstallTools.Internationalization;

namespace Installer.InstallerUtil
{
    /// <summary>
    /// Writes errors through one ILogger, a TextFileLogger in its default folder.
    /// </summary>
    public static class GlobalLog
    {
        private static readonly ILogger m_Logger = new TextFileLogger();

        /// <summary>
        /// Logs the message with the whole exception, inner exceptions included.
        /// </summary>
        public static void LogError(Exception x, string message)
        {
            m_Logger.Write(string.Format("{0} {1}", message, x));
        }

        public static void LogError(string format, params object[] args)
        {
            m_Logger.Write(string.Format(format, args));
        }
    }
}
