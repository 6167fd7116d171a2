namespace GrapeCity.Installers.JalraLio.Containers
{
    /// <summary>
    /// How an installed product uninstalls; the type of DTITileControl.UnInstallType.
    /// </summary>
    public enum UninstallTypeEnum
    {
    }
}
