using System;
using System.Linq;
using System.IO;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Models.Assets;
using WaveEditor.Core.ViewModels;
using WaveAssetViewer.Viewport.Manager;
using WaveEditor.Core.Helpers;
using WaveEditor.GTKUtils.Helpers;
using Gtk;

namespace WaveAssetViewer
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class CubeMapWidget : Gtk.Bin
    {
        #region Attributes

        /// <summary>
        /// Left image path.
        /// </summary>
        private const string LeftPath = "posx";

        /// <summary>
        /// Right image path.
        /// </summary>
        private const string RightPath = "negx";

        /// <summary>
        /// Top image path.
        /// </summary>
        private const string TopPath = "posy";

        /// <summary>
        /// Bottom image path.
        /// </summary>
        private const string BottomPath = "negy";

        /// <summary>
        /// Front image path.
        /// </summary>
        private const string FrontPath = "posz";

        /// <summary>
        /// Back image path.
        /// </summary>
        private const string BackPath = "negz";

        /// <summary>
        /// Icon image.
        /// </summary>
        private Image icon;
        #endregion

        /// <summary>
        /// Occurs when property has been changed.
        /// </summary>
        public event EventHandler<PropertyVM> PropertyChanged;

        #region Public properties

        /// <summary>
        /// Gets or sets the asset.
        /// </summary>
        /// <value>
        /// The asset.
        /// </value>
        public CubeMapModel Asset { get; set; }

        /// <summary>
        /// Gets or sets the asset Path.
        /// </summary>
        /// <value>
        /// The asset Path.
        /// </value>
        public string AssetPath { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeMapWidget"/> class.
        /// </summary>
        public CubeMapWidget()
        {
            // The six face buttons start with the shared placeholder image from Build; only faces
            // already on disk get a real thumbnail.
            this.Build();
            this.icon = new Image(PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/pause.png"))));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Refreshes all thumbnails
        /// </summary>
        private void RefreshThumbnails()
        {
            this.RefreshThumbnail(button: this.leftButton, path: LeftPath);
            this.RefreshThumbnail(button: this.rightButton, path: RightPath);
            this.RefreshThumbnail(button: this.topButton, path: TopPath);
            this.RefreshThumbnail(button: this.bottomButton, path: BottomPath);
            this.RefreshThumbnail(button: this.frontButton, path: FrontPath);
            this.RefreshThumbnail(button: this.backButton, path: BackPath);
        }

        /// <summary>
        /// Refreshes the thumbnail.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="path">The path.</param>
        private void RefreshThumbnail(Button button, string path)
        {
            // Faces are found by base name with any extension, so "posx.png" or "posx.jpg" both
            // match; the first match wins if several exist.
            var fileName = Directory.GetFiles(this.AssetPath, path + ".*").FirstOrDefault();
            // A face with no file keeps its placeholder image and tooltip.
            if (fileName != null)
            {
                // UpdateButton queues the work on the GTK thread, so this can run from any thread.
                CubeMapWidget.UpdateButton(fileButton: button, destPath: fileName);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the specified asset viewport.
        /// </summary>
        /// <param name="assetViewport">The asset viewport.</param>
        public void Init(IAssetViewport assetViewport)
        {
            // The viewport argument is not used; AssetPath must already be set, since
            // Directory.GetFiles throws on a null or missing folder.
            this.RefreshThumbnails();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the Clicked event of the rightButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnRightButtonClicked(object sender, EventArgs e)
        {
            this.SelectImage(button: sender as Button, path: RightPath);
        }

        /// <summary>
        /// Handles the Clicked event of the leftButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnLeftButtonClicked(object sender, EventArgs e)
        {
            this.SelectImage(button: sender as Button, path: LeftPath);
        }

        /// <summary>
        /// Handles the Clicked event of the topButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnTopButtonClicked(object sender, EventArgs e)
        {
            this.SelectImage(button: sender as Button, path: TopPath);
        }

        /// <summary>
        /// Handles the Clicked event of the bottomButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnBottomButtonClicked(object sender, EventArgs e)
        {
            this.SelectImage(button: sender as Button, path: BottomPath);
        }

        /// <summary>
        /// Handles the Clicked event of the frontButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnFrontButtonClicked(object sender, EventArgs e)
        {
            this.SelectImage(button: sender as Button, path: FrontPath);
        }

        /// <summary>
        /// Handles the Clicked event of the backButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnBackButtonClicked(object sender, EventArgs e)
        {
            this.SelectImage(button: sender as Button, path: BackPath);
        }

        /// <summary>
        /// Selects the image.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="path">Image File Path.</param>
        private void SelectImage(Button button, string path)
        {
            var fileChooser = new FileChooserDialog("Choose image", (Window)this.Toplevel, FileChooserAction.Open);
            fileChooser.AddButton("Cancel", ResponseType.Cancel);
            fileChooser.AddButton("Open", ResponseType.Ok);
            fileChooser.SelectMultiple = false;
            FileFilter filter = new FileFilter();
            filter.AddMimeType("image/png");
            filter.AddMimeType("image/jpeg");
            filter.AddMimeType("image/bmp");
            filter.AddPattern(pattern: "*.jpg");
            filter.AddPattern(pattern: "*.png");
            filter.AddPattern(pattern: "*.bmp");
            fileChooser.Filter = filter;
            // Cancel, closing the dialog or an empty file name leaves the folder and button
            // untouched, but the dialog is still destroyed below.
            if (fileChooser.Run() == (int)ResponseType.Ok &&
                   !string.IsNullOrEmpty(fileChooser.Filename))
            {
                // This tooltip is overwritten with the copied path once UpdateButton runs.
                button.TooltipText = fileChooser.Filename;
                // The extension is lowercased so the stored face is always named like "posx.png"
                // even when the source was "Sky.PNG".
                string extensionFile = System.IO.Path.GetExtension(path: fileChooser.Filename).ToLower();
                var destPath = FileUtils.PathCombine(this.AssetPath, path + extensionFile);
                // Every earlier file for this face is deleted first, whatever its extension, so
                // only one file per face remains and RefreshThumbnail finds the new one.
                if (Directory.Exists(this.AssetPath))
                {
                    // Deleting also clears a file already named destPath, which File.Copy would
                    // otherwise refuse to overwrite.
                    foreach (var file in Directory.EnumerateFiles(this.AssetPath, string.Format("{0}.*", path)))
                    {
                        if (!CubeMapWidget.IsSameFile(file, fileChooser.Filename))
                        {
                            File.Delete(file);
                        }
                    }
                }

                // If the folder does not exist, the copy throws and no event is raised.
                if (!CubeMapWidget.IsSameFile(fileChooser.Filename, destPath))
                {
                    File.Copy(fileChooser.Filename, destPath);
                }

                CubeMapWidget.UpdateButton(fileButton: button, destPath: destPath);
                // Listeners get a null PropertyVM, so they learn only that some face changed.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, null);
                }
            }

            // The dialog is destroyed on every path except an exception from the copy or delete
            // steps.
            fileChooser.Destroy();
        }

        /// <summary>
        /// Determines whether two paths refer to the same file.
        /// </summary>
        /// <param name="first">The first path.</param>
        /// <param name="second">The second path.</param>
        /// <returns>True if both paths are the same.</returns>
        private static bool IsSameFile(string first, string second)
        {
            return string.Equals(System.IO.Path.GetFullPath(first), System.IO.Path.GetFullPath(second), StringComparison.Ordinal);
        }

        /// <summary>
        /// Updates the button.
        /// </summary>
        /// <param name="fileButton">The file button.</param>
        /// <param name="destPath">The dest path.</param>
        private static void UpdateButton(Button fileButton, string destPath)
        {
            // Both callers may run off the GTK thread, and GTK widgets must be changed on it.
            Gtk.Application.Invoke((o, e) =>
            {
                fileButton.TooltipText = destPath;
                // Each thumbnail is scaled to a ThumbnailSize square, so non-square faces are
                // stretched.
                fileButton.Image = new Image(PixbufHelper.GetPixbuf(System.IO.Path.Combine(destPath)).ScaleSimple(PixbufHelper.ThumbnailSize, PixbufHelper.ThumbnailSize, Gdk.InterpType.Bilinear));
            });
        }
        #endregion
    }
}
