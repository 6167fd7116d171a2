namespace GrapeCity.Installers.JalraLio.Containers
{
    /// <summary>
    /// The state a product tile shows: each type but Default shows the alert icon.
    /// </summary>
    public enum TileTypeEnum
    {
        Default,
        Installed,
        OlderVersion,
        DownloadOnly,
        MissingPrerequisites,
        OlderMSIVersion,
        ModifyInstalled
    }
}
