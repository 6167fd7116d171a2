namespace GrapeCity.Installers.JalraLio.Containers
{
    /// <summary>
    /// How a product installs, as the integer install option that a tile is built with.
    /// </summary>
    internal enum InstallOptionEnum
    {
        InstallNotApplicable = 0,
        SilentInstallMSI = 1,
        InteractiveInstallMSI = 2
    }
}
