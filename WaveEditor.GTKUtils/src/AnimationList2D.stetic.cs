/*
 * Builds the clip list's widget tree: a vertical box holding a framed tree view under an
 * Animations label, with a row of add and delete buttons with plus and minus icons below it. Build
 * assigns the widget fields that the other part of AnimationList2D uses, so it must run before any
 * of them are touched. The children are shown, but the widget itself ends hidden.
 */
namespace WaveEditor.GTKUtils {
	using System;
	using System.ComponentModel;
	using WaveEditor.Core;
	using Gdk;
	using Gtk;
	using WaveEditor.GTKUtils.Messages;
	using WaveEngine.Framework.Graphics;
	using WaveEngine.Framework.Models.Assets;
	
	public partial class AnimationList2D {
		
		private Gtk.VBox vbox3;
		private Gtk.Frame frame2;
		private Gtk.Alignment GtkAlignment2;
		private Gtk.TreeView clipsTreeView;
		private Gtk.Label GtkLabel2;
		private Gtk.HBox hbox2;
		private Gtk.Button addButton;
		private Gtk.Button deleteButton;
		protected virtual void Build() {
			Stetic.BinContainer.Attach(this);
			this.Name = "WaveEditor.GTKUtils.AnimationList2D";
			// Container child WaveEditor.GTKUtils.AnimationList2D.Gtk.Container+ContainerChild
			this.vbox3 = new Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			// Container child vbox3.Gtk.Box+BoxChild
			this.frame2 = new Gtk.Frame();
			this.frame2.Name = "frame2";
			// Container child frame2.Gtk.Container+ContainerChild
			this.GtkAlignment2 = new Gtk.Alignment(0F, 0F, 1F, 1F);
			this.GtkAlignment2.Name = "GtkAlignment2";
			this.GtkAlignment2.TopPadding = ((uint)(5));
			// Container child GtkAlignment2.Gtk.Container+ContainerChild
			this.clipsTreeView = new Gtk.TreeView();
			this.clipsTreeView.CanFocus = true;
			this.clipsTreeView.Name = "clipsTreeView";
			this.GtkAlignment2.Add(this.clipsTreeView);
			this.frame2.Add(this.GtkAlignment2);
			// Container child frame2.Gtk.Container+ContainerChild
			this.GtkLabel2 = new Gtk.Label();
			this.GtkLabel2.Name = "GtkLabel2";
			// The label text goes through the translation catalog.
			this.GtkLabel2.LabelProp = Mono.Unix.Catalog.GetString("Animations");
			this.GtkLabel2.UseMarkup = true;
			this.frame2.LabelWidget = this.GtkLabel2;
			this.vbox3.Add(this.frame2);
			// The frame is first in the vertical box and is added with default packing, so it
			// takes the extra height.
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.vbox3[this.frame2]));
			w3.Position = 0;
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox2 = new Gtk.HBox();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			// Container child hbox2.Gtk.Box+BoxChild
			this.addButton = new Gtk.Button();
			this.addButton.CanFocus = true;
			this.addButton.Name = "addButton";
			this.addButton.UseUnderline = true;
            Gtk.Image i1 = new Gtk.Image();
            // The icon files are read from Resources under the application base directory when the
            // Pixbuf is constructed.
            i1.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.addButton.Image = i1;
			this.hbox2.Add(this.addButton);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hbox2[this.addButton]));
			// Both buttons are packed from the end of the row, so they sit at its right edge and
			// do not stretch.
			w4.PackType = Gtk.PackType.End;
			w4.Position = 1;
			w4.Expand = false;
			w4.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.deleteButton = new Gtk.Button();
			this.deleteButton.CanFocus = true;
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.UseUnderline = true;
            Gtk.Image i2 = new Gtk.Image();
            i2.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/minus.png"));
            this.deleteButton.Image = i2;
			this.hbox2.Add(this.deleteButton);
			Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hbox2[this.deleteButton]));
			w5.PackType = Gtk.PackType.End;
			w5.Position = 2;
			w5.Expand = false;
			w5.Fill = false;
			this.vbox3.Add(this.hbox2);
			Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox2]));
			w6.Position = 1;
			// The button row keeps its natural height.
			w6.Expand = false;
			w6.Fill = false;
			this.Add(this.vbox3);
			if ((this.Child != null)) {
				this.Child.ShowAll();
			}
			// Only the children are shown; the bin itself stays hidden until its owner shows it.
			this.Hide();
		}
	}
}
