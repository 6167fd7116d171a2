namespace GrapeCity.Installers.JalraLio.Containers
{
    /// <summary>
    /// One zip package of a product; the item type of DTITileControl.ZipContainers.
    /// </summary>
    public class ZipContainer
    {
    }
}
