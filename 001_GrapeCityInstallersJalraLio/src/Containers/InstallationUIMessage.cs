/*
 * Holds a product name, a message string and a current step number as plain settable properties,
 * with no logic of its own.
 */
namespace GrapeCity.Installers.JalraLio.Containers
{
    internal class InstallationUIMessage
    {
        #region Properties

        internal string ProductName
        {
            get;
            set;
        }

        internal string Message
        {
            get;
            set;
        }

        internal int CurrentStep
        {
            get;
            set;
        }

        #endregion
    }
}
