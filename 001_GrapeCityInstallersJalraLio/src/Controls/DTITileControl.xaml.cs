/*
 * A selectable tile that shows text and an image and carries one product's install data: download
 * URLs and sizes, install-mode flags, and registry and uninstall strings. The main constructor
 * derives the install mode from installOption and the extension of the download URL. TileType
 * drives the alert icon, the tooltip text and, for some types, whether the checkbox is enabled.
 * Clicking the tile toggles Selected and raises TileButtonClicked. A click on a tile whose
 * checkbox is disabled instead shows a dialog with the alert text. Selected mirrors the checkbox
 * state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Installers.JalraLio.Containers;
using GrapeCity.Installers.JalraLio.Variables;

namespace GrapeCity.Installers.JalraLio.Controls
{
    public partial class DTITileControl : UserControl
    {
        #region Call back for tile selection

        /// <summary>
        /// Raised with this tile as sender after the tile button toggles Selected, and after a
        /// direct checkbox click. It is not raised on the disabled-checkbox path.
        /// </summary>
        public event EventHandler TileButtonClicked;

        #endregion

        #region Fields

        /// <summary>
        /// Set only through TileType, so that SetTileType runs on every change.
        /// </summary>
        private TileTypeEnum _tileType;
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public DTITileControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DTITileControl(string id, int installOption, string tileText, Brush tileColor, ImageSource tileImage, string msiUrl, string msiUrl64)
        {
            InitializeComponent();

            this.Id = id;
            // Installable is false for InstallNotApplicable or for a URL ending in .zip or .vsix,
            // checked case-insensitively through ToLower. For example, "pkg.ZIP" makes the tile
            // download-only. msiUrl must be non-null, or ToLower throws.
            this.Installable = (installOption != (int)InstallOptionEnum.InstallNotApplicable) && !msiUrl.ToLower().EndsWith(".zip") && !msiUrl.ToLower().EndsWith(".vsix");

            // At most one of the three mode flags is set. An installable tile whose option matches
            // neither MSI value leaves all three false.
            if (!this.Installable || installOption == (int)InstallOptionEnum.InstallNotApplicable)
            {
                this.DownloadOnly = true;
            }
            else if (installOption == (int)InstallOptionEnum.SilentInstallMSI)
            {
                this.SilentInstall = true;
            }
            else if (installOption == (int)InstallOptionEnum.InteractiveInstallMSI)
            {
                this.InteractiveInstall = true;
            }

            this.DownloadUrl = msiUrl;
            // DownloadUrl64 is not checked for an extension; Installable depends only on msiUrl.
            this.DownloadUrl64 = msiUrl64;
            this.TileText = tileText;
            this.TileImage = tileImage;

            // Setting the type runs SetTileType, which hides the alert icon and enables the
            // checkbox.
            this.TileType = TileTypeEnum.Default;

            // These values are set only in this constructor. The default constructor leaves
            // ZipContainers and the strings null.
            ZipContainers = new List<ZipContainer>();
            InstallationComplete = false;
            ControlRegKey = "";
            this.ExistingControlReg = "";
        }
        #endregion

        #region Properties

        public string ControlRegKey { get; set; }

        public bool InstallationComplete { get; set; }

        public string ExistingControlReg { get; set; }

        public List<ZipContainer> ZipContainers { get; set; }

        public string UninstallString { get; set; }

        public string Id { get; set; }

        public UninstallTypeEnum UnInstallType { get; set; }

        public bool Installable { get; set; }

        public int DownloadSize { get; set; }

        public int DownloadSize64 { get; set; }

        public string DownloadUrl { get; set; }

        public string DownloadUrl64 { get; set; }

        public string ProductTitleString { get; set; }

        public string ProductVersionString { get; set; }

        public bool SilentInstall { get; set; }

        public bool InteractiveInstall { get; set; }

        public bool DownloadOnly { get; set; }

        public bool Completed { get; set; }

        public bool Completed64 { get; set; }

        public string DownloadHelpUrl { get; set; }

        public long DownloadHelpSize { get; set; }

        public string AdImage { get; set; }

        /// <summary>
        /// The text lives only in the tbTileText text block, not in a dependency property of this
        /// control.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public string TileText
        {
            get
            {
                return this.tbTileText.Text;
            }
            set
            {
                this.tbTileText.Text = value;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public ImageSource TileImage
        {
            get { return imgTileImage.Source; }
            set
            {
                imgTileImage.Source = value;
            }
        }

        public bool Selected
        {
            // IsChecked.Value throws if the checkbox is ever in the indeterminate (null) state.
            get { return cbSelect.IsChecked.Value; }
            set { cbSelect.IsChecked = value; }
        }

        public TileTypeEnum TileType
        {
            get
            {
                return _tileType;
            }
            set
            {
                this._tileType = value;
                this.SetTileType();
            }
        }

        /// <summary>
        /// This is read only when TileType is set to MissingPrerequisites, so it must be assigned
        /// before then to show in the tooltip.
        /// </summary>
        public string MissingPrerequisitesString { get; set; }

        #endregion

        #region Methods

        private void TileButton_Click(object sender, RoutedEventArgs e)
        {
            // The disabled path shows the alert header and text in a dialog with hidden scroll
            // bars. For ModifyInstalled it still toggles Selected, because IsChecked can be set on
            // a disabled checkbox.
            if (!cbSelect.IsEnabled)
            {
                DTIMessageBoxWithScrollBar messageBox = new DTIMessageBoxWithScrollBar(this.AlertToolTipHeader.Text, this.AlertToolTip.Text, MessageBoxButton.OK, true);
                messageBox.ShowDialog();
                if (_tileType == TileTypeEnum.ModifyInstalled)
                {
                    Selected = !Selected;
                }
                // Returns without raising TileButtonClicked, so listeners do not see toggles made
                // on this path.
                return;
            }
            Selected = !Selected;
            if (TileButtonClicked != null)
            {
                TileButtonClicked(this, new EventArgs());
            }
        }

        private void TileButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void TileButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// The checkbox has already toggled itself when Click fires, so only the event is raised.
        /// Handled stops the routed Click from bubbling to ancestors' Click handlers.
        /// </summary>
        private void cbSelect_Click(object sender, RoutedEventArgs e)
        {
            if (TileButtonClicked != null)
            {
                TileButtonClicked(this, new EventArgs());
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only Default, Installed, MissingPrerequisites and the default branch change
        /// cbSelect.IsEnabled; the other types keep the previous state. For example, Installed
        /// followed by ModifyInstalled leaves the checkbox disabled, so clicks take the dialog
        /// branch in TileButton_Click.
        /// </summary>
        private void SetTileType()
        {
            // The tooltip text is reset on each call but the header is not, so Default keeps the
            // last header text.
            AlertToolTip.Text = string.Empty;
            switch (this.TileType)
            {
                case TileTypeEnum.Default:
                    imgTileAlert.Visibility = Visibility.Hidden;
                    cbSelect.IsEnabled = true;
                    break;
                case TileTypeEnum.Installed:
                    imgTileAlert.Visibility = Visibility.Visible;
                    // A missing resource key returns null here, and ToString would then throw.
                    AlertToolTip.Text = Application.Current.Resources["AlreadyInstallText"].ToString();
                    AlertToolTipHeader.Text = Application.Current.Resources["AlreadyInstallHeader"].ToString();
                    cbSelect.IsEnabled = false;
                    this.Selected = false;
                    break;
                case TileTypeEnum.OlderVersion:
                    imgTileAlert.Visibility = Visibility.Visible;
                    AlertToolTip.Text = Application.Current.Resources["OlderVersionText"].ToString();
                    AlertToolTipHeader.Text = Application.Current.Resources["OlderVersionTextSmall"].ToString();
                    break;
                case TileTypeEnum.DownloadOnly:
                    imgTileAlert.Visibility = Visibility.Visible;
                    AlertToolTip.Text = Application.Current.Resources["DownloadOnlyText"].ToString();
                    // This header is a literal string, not an application resource.
                    AlertToolTipHeader.Text = "Download Only";
                    break;
                case TileTypeEnum.MissingPrerequisites:
                    imgTileAlert.Visibility = Visibility.Visible;
                    AlertToolTip.Text = Application.Current.Resources["MissingPrerequisites"].ToString()
                        + "\n" + this.MissingPrerequisitesString;
                    AlertToolTipHeader.Text = Application.Current.Resources["MissingPrerequisitesHeader"].ToString();
                    cbSelect.IsEnabled = false;
                    this.Selected = false;
                    break;
                case TileTypeEnum.OlderMSIVersion:
                    imgTileAlert.Visibility = Visibility.Visible;
                    AlertToolTip.Text = Application.Current.Resources["OlderVersionText"].ToString();
                    AlertToolTipHeader.Text = Application.Current.Resources["OlderVersionTextSmall"].ToString();
                    break;
                case TileTypeEnum.ModifyInstalled:
                    imgTileAlert.Visibility = Visibility.Visible;
                    // Only this case sets the checkbox's visibility; no case in this method hides
                    // it.
                    this.cbSelect.Visibility = Visibility.Visible;
                    AlertToolTip.Text = Application.Current.Resources["ModifyInstalledText"].ToString();
                    AlertToolTipHeader.Text = Application.Current.Resources["AlreadyInstallHeader"].ToString();
                    break;
                default:
                    imgTileAlert.Visibility = Visibility.Hidden;
                    cbSelect.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Does nothing while the checkbox is disabled, unlike assigning Selected, which changes
        /// the checkbox regardless.
        /// </summary>
        public void MarkSelect(bool check)
        {
            if (cbSelect.IsEnabled)
            {
                this.Selected = check;
            }
        }

        #endregion
    }
}
