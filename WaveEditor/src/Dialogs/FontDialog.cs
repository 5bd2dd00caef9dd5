/*
 * Lets the user choose a font family, style and size from three linked lists, and leaves the
 * choice in the public fields for the caller. The constructor binds each tree view to its own list
 * store, wires the selection handlers and fills the family list from the font service. Picking a
 * family refills the styles and empties the sizes. Picking a style records its file path and fills
 * the sizes, which preselects one. Picking a size stores it as an integer.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Pango;
using System.IO;
using WaveEditor.Core;
using WaveEditor.Core.Services;
using WaveEditor.Exporter;

namespace WaveEditor.Dialogs
{
	public partial class FontDialog : Dialog
	{
		ListStore familyStore;
		ListStore styleStore;
		ListStore sizeStore;

		const int defaultFontSize = 16;

		List<string> defaultFontSizes = new List<string>()
		{ "6", "8", "9", "10", "11", "12", "14", "16", "18", "24", "30", "36", "48", "60", "72"};

		public string fontFamilySelected;
		public string fontPathSelected;
		public int fontSizeSelected;

        VBox vbox2;
        HBox hbox1;
        ScrolledWindow scrolledwindow1;
        TreeView fontFamilyTreeView;
        ScrolledWindow scrolledwindow2;
        TreeView fontStyleTreeView;
        ScrolledWindow scrolledwindow3;
        TreeView fontSizeTreeView;
        Frame frame1;
        Gtk.Alignment GtkAlignment2;
        Label preview;
        Label GtkLabel2;
        Button buttonCancel;
        Button buttonOk;

		public FontDialog()
		{
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();

			familyStore = new ListStore(typeof(string));
			fontFamilyTreeView.Model = familyStore;
			fontFamilyTreeView.AppendColumn("Font Family", new CellRendererText(), "text", 0);
			fontFamilyTreeView.Selection.Changed += new EventHandler(fontFamilySelectionChanged);

			// Column 0 holds the style name shown in the view; column 1 holds the font file path,
			// which is not displayed and is read back when a style is selected.
			styleStore = new ListStore(typeof(string), typeof(string));
			fontStyleTreeView.Model = styleStore;
			fontStyleTreeView.Selection.Changed += new EventHandler(fontStyleSelectionChanged);
			fontStyleTreeView.AppendColumn("Font Style", new CellRendererText(), "text", 0);

			sizeStore = new ListStore(typeof(string));
			fontSizeTreeView.Model = sizeStore;
			fontSizeTreeView.Selection.Changed += new EventHandler(fontSizeSelectionChanged);
			fontSizeTreeView.AppendColumn("Font Size", new CellRendererText(), "text", 0);

			this.RefreshFontList();
		}

		void RefreshFontList()
		{
			familyStore.Clear();

			foreach (string font in WaveEditorServices.FontService.FontFamilies)
			{
				familyStore.AppendValues(font);
			}
		}

		void fontFamilySelectionChanged(object sender, EventArgs e)
		{
			TreeIter iter;

			if (fontFamilyTreeView.Selection.GetSelected(out iter))
			{
				fontFamilySelected = familyStore.GetValue(iter, 0) as string;

				this.RefreshFontStylesList(fontFamilySelected);

				// The preview gets only the family, so style and size choices do not change how it
				// looks.
				FontDescription fd = new FontDescription();
				fd.Family = fontFamilySelected;
				preview.ModifyFont(fd);
			}
		}

		void RefreshFontStylesList(string fontFamily)
		{
			styleStore.Clear();
			sizeStore.Clear();

			List<FontService.FontInfo> fontPath = WaveEditorServices.FontService.FontPathListByFontFamily(fontFamily);

			if (fontPath != null)
			{
				foreach (FontService.FontInfo font in fontPath)
				{
					styleStore.AppendValues(font.Style, font.Path);
				}

				// Until a style is picked, the first style's path and the default size stand as
				// the choice, so choosing a family alone already fills all three result fields.
				fontPathSelected = fontPath[0].Path;
				fontSizeSelected = defaultFontSize;
			}
		}

		void fontStyleSelectionChanged(object sender, EventArgs e)
		{
			TreeIter iter;

			if (fontStyleTreeView.Selection.GetSelected(out iter))
			{
				// Reads the hidden path column, not the style name shown in column 0.
				fontPathSelected = styleStore.GetValue(iter, 1) as string;

				this.RefreshFontSizeList();
			}
		}

		void RefreshFontSizeList()
		{
			sizeStore.Clear();

			// Starting at 1 leaves out the first entry, "6", so the rows read "8" through "72".
			for (int i = 1; i < defaultFontSizes.Count; i++)
			{
				sizeStore.AppendValues(defaultFontSizes[i]);
			}

			// Because "6" was skipped, row 6 holds "16"; selecting it raises the size handler,
			// which sets fontSizeSelected.
			if (defaultFontSizes.Count > 6)
			{
				//Select the size 16 by default
				fontSizeTreeView.Selection.SelectPath(new TreePath("6"));
			}
		}

		void fontSizeSelectionChanged(object sender, EventArgs e)
		{
			TreeIter iter;

			if (fontSizeTreeView.Selection.GetSelected(out iter))
			{
				// Rows come only from defaultFontSizes, which are all whole-number strings, so the
				// parse succeeds.
				fontSizeSelected = int.Parse(sizeStore.GetValue(iter, 0) as string);
			}
		}
	}
}
