using Gtk;
using System;
using Mono.Unix;

namespace WaveMaterialEditor
{
	public partial class MainWindow
	{
		private Gtk.HPaned hpaned1;
		private Gtk.VBox vbox2;
		private Gtk.HBox hbox1;
		private Gtk.ComboBox cModel;
		private Gtk.ColorButton cBackground;
		private WaveMaterialEditor.WaveIntegration.Viewport viewport;
		private Gtk.VBox vbox1;
		private Gtk.HBox hbox2;
		private Gtk.Label label1;
		private Gtk.ComboBox cShader;
		private Gtk.ScrolledWindow scrolledwindow1;
		private WaveEditor.GTKUtils.Widgets.PropertyPanel propertyPanel;
		private Gtk.HBox hbox3;
		private Gtk.Button bCreate;
		private Gtk.Button bCancel;

		protected virtual void Build()
		{
			this.Name = "WaveMaterialEditor.MainWindow";
			this.Title = Catalog.GetString("Material Editor");
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;

			this.hpaned1 = new Gtk.HPaned();
			this.hpaned1.CanFocus = true;
			this.hpaned1.Name = "hpaned1";
			this.hpaned1.Position = 355;

			this.vbox2 = new Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			this.vbox2.BorderWidth = 8u;

			this.hbox1 = new Gtk.HBox();
			this.hbox1.HeightRequest = 40;
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;

			this.cModel = Gtk.ComboBox.NewText();
			this.cModel.AppendText(Catalog.GetString("Sphere"));
			this.cModel.AppendText(Catalog.GetString("Cube"));
			this.cModel.AppendText(Catalog.GetString("Cylinder"));
			this.cModel.AppendText(Catalog.GetString("Torus"));
			this.cModel.AppendText(Catalog.GetString("Plane"));
			Gtk.Tooltips tooltips = new Gtk.Tooltips();
			tooltips.SetTip(this.cModel, "Model type", "Model type");
			this.cModel.Name = "cModel";
			this.cModel.Active = 0;
			this.hbox1.Add(this.cModel);
			Gtk.Box.BoxChild cModelChild = (Gtk.Box.BoxChild)this.hbox1[this.cModel];
			cModelChild.Position = 0;
			cModelChild.Expand = false;
			cModelChild.Fill = false;

			this.cBackground = new Gtk.ColorButton();
			tooltips.SetTip(this.cBackground, "Background color", "Background color");
			this.cBackground.CanFocus = true;
			this.cBackground.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
			this.cBackground.Name = "cBackground";
			this.hbox1.Add(this.cBackground);
			Gtk.Box.BoxChild cBackgroundChild = (Gtk.Box.BoxChild)this.hbox1[this.cBackground];
			cBackgroundChild.Position = 1;
			cBackgroundChild.Expand = false;
			cBackgroundChild.Fill = false;

			this.vbox2.Add(this.hbox1);
			Gtk.Box.BoxChild hbox1Child = (Gtk.Box.BoxChild)this.vbox2[this.hbox1];
			hbox1Child.Position = 0;
			hbox1Child.Expand = false;
			hbox1Child.Fill = false;

			this.viewport = new WaveMaterialEditor.WaveIntegration.Viewport();
			this.viewport.HeightRequest = 0;
			this.viewport.Name = "viewport";
			this.viewport.IsMinimized = false;
			this.vbox2.Add(this.viewport);
			Gtk.Box.BoxChild viewportChild = (Gtk.Box.BoxChild)this.vbox2[this.viewport];
			viewportChild.Position = 1;

			this.hpaned1.Add(this.vbox2);
			Gtk.Paned.PanedChild vbox2Child = (Gtk.Paned.PanedChild)this.hpaned1[this.vbox2];
			vbox2Child.Resize = false;

			this.vbox1 = new Gtk.VBox();
			this.vbox1.Name = "vbox1";
			this.vbox1.Spacing = 6;
			this.vbox1.BorderWidth = 8u;

			this.hbox2 = new Gtk.HBox();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			this.hbox2.BorderWidth = 5u;

			this.label1 = new Gtk.Label();
			this.label1.WidthRequest = 127;
			this.label1.Name = "label1";
			this.label1.Xalign = 1F;
			this.label1.LabelProp = Catalog.GetString("Shader:");
			this.hbox2.Add(this.label1);
			Gtk.Box.BoxChild label1Child = (Gtk.Box.BoxChild)this.hbox2[this.label1];
			label1Child.Position = 0;
			label1Child.Expand = false;
			label1Child.Fill = false;

			this.cShader = Gtk.ComboBox.NewText();
			this.cShader.Name = "cShader";
			this.hbox2.Add(this.cShader);
			Gtk.Box.BoxChild cShaderChild = (Gtk.Box.BoxChild)this.hbox2[this.cShader];
			cShaderChild.Position = 1;

			this.vbox1.Add(this.hbox2);
			Gtk.Box.BoxChild hbox2Child = (Gtk.Box.BoxChild)this.vbox1[this.hbox2];
			hbox2Child.Position = 0;
			hbox2Child.Expand = false;
			hbox2Child.Fill = false;

			this.scrolledwindow1 = new Gtk.ScrolledWindow();
			this.scrolledwindow1.CanFocus = true;
			this.scrolledwindow1.Name = "scrolledwindow1";
			this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;

			Gtk.Viewport propertyViewport = new Gtk.Viewport();
			propertyViewport.ShadowType = Gtk.ShadowType.None;

			this.propertyPanel = new WaveEditor.GTKUtils.Widgets.PropertyPanel();
			this.propertyPanel.Events = Gdk.EventMask.ButtonPressMask;
			this.propertyPanel.Name = "propertyPanel";
			this.propertyPanel.Mask = 0;
			propertyViewport.Add(this.propertyPanel);
			this.scrolledwindow1.Add(propertyViewport);

			this.vbox1.Add(this.scrolledwindow1);
			Gtk.Box.BoxChild scrolledwindow1Child = (Gtk.Box.BoxChild)this.vbox1[this.scrolledwindow1];
			scrolledwindow1Child.Position = 1;

			this.hbox3 = new Gtk.HBox();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;

			this.bCreate = new Gtk.Button();
			this.bCreate.WidthRequest = 80;
			this.bCreate.CanFocus = true;
			this.bCreate.Name = "bCreate";
			this.bCreate.UseUnderline = true;
			this.bCreate.Label = Catalog.GetString("Create");
			this.hbox3.Add(this.bCreate);
			Gtk.Box.BoxChild bCreateChild = (Gtk.Box.BoxChild)this.hbox3[this.bCreate];
			bCreateChild.PackType = Gtk.PackType.End;
			bCreateChild.Position = 0;
			bCreateChild.Expand = false;
			bCreateChild.Fill = false;

			this.bCancel = new Gtk.Button();
			this.bCancel.WidthRequest = 80;
			this.bCancel.CanFocus = true;
			this.bCancel.Name = "bCancel";
			this.bCancel.UseUnderline = true;
			this.bCancel.Label = Catalog.GetString(" Cancel");
			this.hbox3.Add(this.bCancel);
			Gtk.Box.BoxChild bCancelChild = (Gtk.Box.BoxChild)this.hbox3[this.bCancel];
			bCancelChild.PackType = Gtk.PackType.End;
			bCancelChild.Position = 1;
			bCancelChild.Expand = false;
			bCancelChild.Fill = false;

			this.vbox1.Add(this.hbox3);
			Gtk.Box.BoxChild hbox3Child = (Gtk.Box.BoxChild)this.vbox1[this.hbox3];
			hbox3Child.Position = 2;
			hbox3Child.Expand = false;
			hbox3Child.Fill = false;

			this.hpaned1.Add(this.vbox1);
			this.Add(this.hpaned1);

			if (this.Child != null)
			{
				this.Child.ShowAll();
			}

			this.DefaultWidth = 913;
			this.DefaultHeight = 585;
			this.Show();

			this.DeleteEvent += new Gtk.DeleteEventHandler(this.OnDeleteEvent);
			this.cModel.Changed += new EventHandler(this.OnCModelChanged);
			this.cBackground.ColorSet += new EventHandler(this.OnCBackgroundColorSet);
			this.cShader.Changed += new EventHandler(this.OnCShaderChanged);
			this.bCancel.Clicked += new EventHandler(this.OnBCancelClicked);
			this.bCreate.Clicked += new EventHandler(this.OnBCreateClicked);
		}
	}
}
