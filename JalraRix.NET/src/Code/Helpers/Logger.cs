/*
 * Hands out log4net loggers named after the calling source file, whose path the compiler supplies
 * through CallerFilePath.
 */
using System.Runtime.CompilerServices;
using log4net;

namespace JalraRix.NET.Code.Helpers
{
    internal class Logger
    {
        private static readonly ILog log = GetLoggerDotNet();
        public static ILog GetLoggerDotNet(
                [CallerFilePath] string filename = "")
        {
            return LogManager.GetLogger(filename);
        }
    }
}
