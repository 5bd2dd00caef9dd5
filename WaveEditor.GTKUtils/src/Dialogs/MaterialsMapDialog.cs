/*
 * Lets the user edit a mapping from keys to material paths, one row per entry, and exposes the
 * result through the Dictionary property. Rows are built from the source map at construction. The
 * user can add rows with the plus button, remove them with the minus or per-row delete buttons,
 * and point a row at another material through a picker popup. Each row's button shows only a
 * material name, so materialsPaths records the export path for every name seen, and the OK handler
 * uses it to turn names back into paths. With an InternalModel, keys are chosen from the model's
 * material names in a combo; without one, a row's key is the widget name it was created with.
 */
using System;
using System.IO;
using System.Collections.Generic;

using WaveEditor.Core;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Helpers;
using WaveEditor.GTKUtils.Widgets;

using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Components.Graphics3D;
using WaveEditor.Core.Helpers;
using WaveEngine.Common;
using Gdk;

namespace WaveEditor.GTKUtils.Dialogs
{
    public partial class MaterialsMapDialog : Gtk.Dialog
    {
        /// <summary>
        /// Counter for the placeholder keys of new rows. It is static, so all instances share it,
        /// but every constructor resets it to 1.
        /// </summary>
        private static int keyIndex;

        /// <summary>
        /// Filled only by OnButtonOkClicked; it stays empty if the dialog is closed any other way.
        /// </summary>
        private IDictionary<string, string> result;
        private InternalModel model;

        /// <summary>
        /// Maps a material name to its ExportPath and is filled when a row loads a known material
        /// or the picker selects one. The first path seen for a name is kept, so two materials with
        /// the same name map to the same path.
        /// </summary>
        private Dictionary<string, string> materialsPaths;

        private Gtk.VBox vbox2;
        private Gtk.ScrolledWindow scrolledwindow1;
        private Gtk.VBox panel;
        private Gtk.HBox hbox1;
        private Gtk.Button bPlus;
        private Gtk.Button bMinus;
        private Gtk.Button buttonCancel;
        private Gtk.Button buttonOk;

        public IDictionary<string, string> Dictionary
        {
            get
            {
                return result;
            }
        }

        public MaterialsMapDialog(IDictionary<string, string> source, InternalModel model = null)
        {
            keyIndex = 1;
            this.model = model;
            this.result = new Dictionary<string, string>();
            this.materialsPaths = new Dictionary<string, string>();
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));

            this.Build();
            this.LoadValues(source);
            this.panel.ShowAll();
        }

        /// <summary>
        /// Adds one row per source entry in the dictionary's key order; a null source gives an
        /// empty dialog.
        /// </summary>
        private void LoadValues(IDictionary<string, string> source)
        {
            if (source != null)
            {
                foreach (string key in source.Keys)
                {
                    this.AddMaterial(key, source[key]);
                }
            }
        }

        /// <summary>
        /// Each row is an HBox holding, over a model, the combo of the model's material names
        /// with the key chosen, then the material button followed by a delete button. Without a
        /// model the row keeps its key as its name.
        /// </summary>
        private void AddMaterial(string key, string value)
        {            
            Gtk.HBox container = new Gtk.HBox();
            container.Name = key;
            this.panel.PackStart(container, false, false, 2);

            if (this.model != null)
            {
                var keyCombo = new Gtk.ComboBox(this.model.Materials);
                // Active is -1 when the key is not among the model's material names. The combo
                // then starts with no selection, and OK stores that row under an empty key.
                keyCombo.Active = Array.IndexOf(this.model.Materials, key);
                container.PackStart(keyCombo, false, false, 0);
            }

            string materialName = null;
            Gdk.Pixbuf materialThumb = null;
            // A path that resolves to no material gives a button labelled "< Empty >" with no
            // thumbnail and no materialsPaths entry. OK skips such a row unless a material is
            // picked.
            var material = WaveEditorServices.ProjectService.GetMaterialByPath(value, false);
            if (material != null)
            {
                materialName = material.Name;
                materialThumb = PixbufHelper.FromColorArray(material.Model.Thumbnail, 0.5f);                
                if (!this.materialsPaths.ContainsKey(materialName)) {
                    this.materialsPaths.Add(materialName, material.ExportPath);
                }
            }
            else
            {
                materialName = "< Empty >";
            }

            IconTextButton bMaterial = new IconTextButton(materialThumb, materialName);
            bMaterial.SetSizeRequest(80, 58);
            bMaterial.Clicked += bMaterial_Clicked;
            container.PackStart(bMaterial, true, true, 0);

            Gtk.Button bDelete = new Gtk.Button();
            bDelete.WidthRequest = 60;
            Gtk.Image imageDelete = new Gtk.Image();
            imageDelete.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/minus.png")));
            bDelete.Image = imageDelete;
            bDelete.Clicked += bDelete_Clicked;
            container.PackStart(bDelete, false, false, 0);
        }

        /// <summary>
        /// Removes the whole row from the panel. Since OK builds result only from the remaining
        /// rows, the row drops out of the map.
        /// </summary>
        private void bDelete_Clicked(object sender, EventArgs e)
        {
            Gtk.Button button = sender as Gtk.Button;
            if (button.Parent is Gtk.HBox)
            {
                Gtk.HBox container = button.Parent as Gtk.HBox;
                if (container != null)
                {
                    string keyName = string.Empty;
                    result.Remove(keyName);
                    this.panel.Remove(container);
                }
            }
        }

        /// <summary>
        /// Opens the material picker, whose handler captures this row's button so the choice
        /// updates the row that was clicked. Only a MaterialVM whose file exists on disk changes
        /// the button text, icon and materialsPaths; any other choice, including the empty row,
        /// leaves the row as it was. The picker is destroyed after every selection.
        /// </summary>
        private void bMaterial_Clicked(object sender, EventArgs e)
        {
            IconTextButton bMaterial = sender as IconTextButton;

            FloatingExplorerDialog floatingExplorer = new FloatingExplorerDialog(AssetType.Material, this.Toplevel as Gtk.Window, null);
            floatingExplorer.CurrentSelected += (object s, object o) => {
                
                var asset = o as MaterialVM;

                if (asset != null && System.IO.File.Exists(asset.FullPath)) {
                    bMaterial.Text = asset.Name;
                    byte[] materialThumb = asset.Model.Thumbnail;
                    bMaterial.Icon = PixbufHelper.FromColorArray(materialThumb, 0.5f);

                    var parent = (bMaterial.Parent as Gtk.HBox).Children[0];
                    if (!this.materialsPaths.ContainsKey(asset.Name)) {
                        this.materialsPaths.Add(asset.Name, asset.ExportPath);
                    }
                }

                floatingExplorer.Destroy();
            };
            floatingExplorer.ShowAll();
        }

        /// <summary>
        /// New rows get placeholder keys from keyIndex, such as "&lt; key1 &gt;" then "&lt; key2
        /// &gt;", and a placeholder path. Setting the scroll value to Upper brings the new row into
        /// view.
        /// </summary>
        protected void OnBPlusClicked(object sender, EventArgs e)
        {           
            string key = string.Format("< key{0} >", keyIndex++);
            this.AddMaterial(key, "< value >");
            this.panel.ShowAll();
            this.scrolledwindow1.Vadjustment.Value = this.scrolledwindow1.Vadjustment.Upper;
        }

        /// <summary>
        /// Removes only the last row and does nothing when the panel is empty.
        /// </summary>
        protected void OnBMinusClicked(object sender, EventArgs e)
        {
            if (this.panel.Children.Length > 0)
            {
                var widget = this.panel.Children[this.panel.Children.Length - 1];
                this.panel.Remove(widget);
                this.panel.ShowAll();
            }
        }

        /// <summary>
        /// Rows are mapped back to paths by their button text through materialsPaths, under the
        /// key chosen in the combo or, without a model, the row's own key. Names with no stored
        /// path are skipped, and an existing key is never overwritten.
        /// </summary>
        protected void OnButtonOkClicked(object sender, EventArgs e)
        {
            foreach (Gtk.Widget container in this.panel.Children)
            {
                Gtk.HBox boxContainner = container as Gtk.HBox;
                if (boxContainner != null)
                {
                    // With a model, the key is the combo's active text, or an empty string when
                    // nothing is selected; without one, it is the row name set in AddMaterial.
                    string keyName = this.model != null ? (boxContainner.Children[0] as Gtk.ComboBox)?.ActiveText ?? string.Empty : boxContainner.Name;

                    // We only have ref to the material name, so we use the hash previously created
                    var match = boxContainner.Children[this.model != null ? 1 : 0] as IconTextButton;
                    if (match != null)
                    {
                        // For example, a row with combo "Body" and button "Steel", where "Steel"
                        // was recorded with its export path, adds result["Body"] = that path. A
                        // button still reading "< Empty >" adds nothing, and result is never
                        // cleared, so entries from an earlier OK click remain.
                        if (this.materialsPaths.ContainsKey(match.Text) && !result.ContainsKey(keyName))
                        {
                            result.Add(keyName, this.materialsPaths[match.Text]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects each row's active combo text, which can be null for a row with no selection.
        /// Without a model, the list is always empty.
        /// </summary>
        private List<string> GetKeyList()
        {
            System.Collections.Generic.List<string> keyList = new List<string>();
            foreach (Gtk.Widget container in this.panel.Children)
            {
                Gtk.HBox boxContainner = container as Gtk.HBox;
                if (boxContainner != null && boxContainner.Children != null && boxContainner.Children.Length > 0)
                {
                    if (model != null)
                    {
                        Gtk.ComboBox keyEntry = boxContainner.Children[0] as Gtk.ComboBox;
                        if (keyEntry != null)
                        {
                            keyList.Add(keyEntry.ActiveText);
                        }
                    }
                }
            }

            return keyList;
        }
    }
}
