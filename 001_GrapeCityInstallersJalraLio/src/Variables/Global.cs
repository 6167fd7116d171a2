using System.IO;
using System.Text;

namespace GrapeCity.Installers.JalraLio.Variables
{
    /// <summary>
    /// State the installer keeps for its whole run: here the log and the writing of it.
    /// </summary>
    internal static class Global
    {
        #region Fields

        private static readonly StringBuilder _log = new StringBuilder();

        #endregion

        #region Methods

        /// <summary>
        /// Writes the log kept so far to a log file in the user's temp folder.
        /// </summary>
        internal static void WriteLog()
        {
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "GrapeCity.Installers.JalraLio.log"), _log.ToString());
        }

        #endregion
    }
}
