/*
 * Shows a settings object as a list of named categories on the left and a property panel for the
 * chosen category on the right. The constructor fills a two-column list store from
 * settings.Categories and selects the first row so its properties load at once. It also keeps the
 * dialog from shrinking below a fixed size. The OK handler writes the category dictionary back
 * onto Settings.
 */
namespace WaveEditor.GTKUtils
{
    using System.Collections.Generic;
    using System;
    using WaveEditor.GTKUtils.Widgets;
    using Gtk;
    using WaveEngine.Framework.Models.Settings;
    using WaveEditor.Core.ViewModels;
    using System.IO;

    public partial class SettingsDialog : Gtk.Dialog
    {
        /// <summary>
        /// Gets the preferences result.
        /// </summary>
        /// <value>The settings result.</value>
        public ASettings Settings { get; private set; }

        /// <summary>
        /// List store that has the category data.
        /// </summary>
        ListStore store;

        /// <summary>
        /// Selected Path.
        /// </summary>
        TreePath selectedTreePath;

        /// <summary>
        /// The setting categories.
        /// </summary>
        private Dictionary<string, ISettingCategory> settingCategories;

        private Gtk.HPaned hpaned1;
        private Gtk.ScrolledWindow scrolledwindow1;
        private Gtk.TreeView categories;
        private Gtk.ScrolledWindow scrolledwindow2;
        private PropertyPanel propertyPanel;
        private Gtk.Button buttonOk;

        /// <summary>
        /// Minimum dialog size in pixels, enforced on each size allocation.
        /// </summary>
        private int minWidth = 600;
        private int minHeight = 470;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.SettingsDialog"/> class.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="settings">Settings.</param>
        public SettingsDialog(string title, ASettings settings)
        {
            // The icon is read from Resources under the application base directory before the
            // widgets are built.
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            Build();
            // After each allocation, a width or height below the minimum raises the matching size
            // request to 600 or 470 pixels; a larger allocation is left alone.
            this.SizeAllocated += (s, e) =>
            {
                if (this.Allocation.Width < minWidth)
                {
                    this.WidthRequest = minWidth;
                }
                if (this.Allocation.Height < minHeight)
                {
                    this.HeightRequest = minHeight;
                }
            };

            // Settings and Title are only assigned when settings is not null.
            if (settings != null)
            {
                this.Settings = settings;
                this.Title = title;
            }

            TreeViewColumn column = new TreeViewColumn();
            column.Title = "Options";

            CellRendererText rendererText = new CellRendererText();
            column.PackStart(rendererText, true);
            column.AddAttribute(rendererText, "text", 0);

            categories.AppendColumn(column);

            // Column 0 is the category name shown in the list, and column 1 is the category object
            // given to the property panel.
            store = new ListStore(typeof(string), typeof(ISettingCategory));

            this.ReadPreferenceCategories(settings);

            categories.HeadersVisible = false;
            categories.Model = store;
            categories.Selection.Changed += Selection_Changed;

            // The selection handler is attached first, so selecting row 0 here loads that category
            // into the property panel.
            if (this.settingCategories != null && this.settingCategories.Count > 0)
            {
                categories.Selection.SelectPath(new TreePath("0"));
            }
        }

        /// <summary>
        /// Reads available preferences and create a list of categories.
        /// </summary>
        /// <param name="settings">Settings.</param>
        private void ReadPreferenceCategories(ASettings settings)
        {
            // Categories are appended in the dictionary's key order. A null settings object or
            // null Categories leaves the list empty.
            if (settings != null)
            {
                this.settingCategories = settings.Categories;
                if (this.settingCategories != null)
                {
                    foreach (var key in this.settingCategories.Keys)
                    {
                        store.AppendValues(key, this.settingCategories[key]);
                    }
                }
            }
        }

        private void Selection_Changed(object sender, EventArgs e)
        {
            TreeIter iter;

            // Only the first selected row is used; an empty selection leaves the panel showing its
            // previous object.
            TreePath[] iters = categories.Selection.GetSelectedRows();
            if (iters.Length > 0)
            {
                selectedTreePath = iters[0];
                categories.Model.GetIter(out iter, selectedTreePath);
                ISettingCategory settingCategory = categories.Model.GetValue(iter, 1) as ISettingCategory;

                // The category is wrapped in a SimpleObjectVM for the property panel, with null as
                // the second argument.
                this.propertyPanel.CurrentInstance = new SimpleObjectVM(settingCategory, null);
            }
        }

        protected void OnButtonOkClicked(object sender, EventArgs e)
        {
            // Assigns the dictionary read in the constructor back to Settings.
            this.Settings.Categories = this.settingCategories;
        }
    }
}
