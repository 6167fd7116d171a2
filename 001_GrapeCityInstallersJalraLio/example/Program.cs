/*
 * Builds a WPF application in code, merges the installer library's resource dictionary into it,
 * creates five product tiles in different states and shows them in one tile container inside a
 * window. Steps run top to bottom: resources, then tiles, then the container, then Run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GrapeCity.Installers.JalraLio.Containers;
using GrapeCity.Installers.JalraLio.Controls;

namespace GrapeCity.Installers.JalraLio.Example
{
    /// <summary>
    /// Shows a window with a grid of product tiles; a click on the Installed or the
    /// MissingPrerequisites tile opens its alert in DTIMessageBoxWithScrollBar.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment for Application and Window, or their construction
        /// throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            // The pack URI loads the XAML resources from the library assembly into
            // application-wide resources, so every control in the window can look them up.
            app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/GrapeCity.Installers.JalraLio;component/Resources/InstallerResources.xaml") });

            DTITileControl silent = new DTITileControl("silent", 1, "Silent install", null, null, "silent.msi", "silent64.msi");
            DTITileControl interactive = new DTITileControl("interactive", 2, "Interactive install", null, null, "interactive.msi", "interactive64.msi");
            DTITileControl samples = new DTITileControl("samples", 1, "Samples (zip)", null, null, "samples.zip", "");
            // Every TileTypeEnum value but Default shows the alert icon, so only silent and
            // interactive show none.
            samples.TileType = TileTypeEnum.DownloadOnly;
            DTITileControl installed = new DTITileControl("installed", 1, "Installed product", null, null, "installed.msi", "");
            installed.TileType = TileTypeEnum.Installed;
            DTITileControl missing = new DTITileControl("missing", 2, "Missing prerequisites", null, null, "missing.msi", "");
            missing.MissingPrerequisitesString = ".NET Framework 4.8";
            missing.TileType = TileTypeEnum.MissingPrerequisites;

            DTITileContainerControl container = new DTITileContainerControl(2, 3);
            container.Tiles = new List<DTITileControl> { silent, interactive, samples, installed, missing };
            // Run blocks until the window closes, and Main returns after that.
            app.Run(new Window { Title = "Products", Content = container, Width = 600, Height = 400 });
        }
    }
}
