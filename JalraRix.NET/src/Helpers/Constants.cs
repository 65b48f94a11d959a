/*
 * Builds the folder paths under the user's Personal folder where the application keeps its
 * documents and its log file, computed once when the class is first used.
 */
using System;
using System.IO;

namespace JalraRix.NET.Helpers
{
    public static class Constants
    {
        #region Paths
        internal static class Paths
        {
            /// <summary>
            /// Joining the two subfolder names with the platform separator gives two folder levels
            /// below Personal on any platform.
            /// </summary>
            internal static string ApplicationDocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "Contoso Capital" + Path.DirectorySeparatorChar + "Fund Manager");

            internal static string LogFileFolder = Path.Combine(ApplicationDocumentsPath, "Logs");
            internal static string log4netPath = Path.Combine(LogFileFolder, "JalraRixNET.log");
        }
        #endregion
    }
}
