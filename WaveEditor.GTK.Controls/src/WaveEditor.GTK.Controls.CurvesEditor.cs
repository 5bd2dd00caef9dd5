/*
 * Builds the editor's widget tree: an HBox holding the DrawableObjectManager canvas that
 * CurvesEditor paints on, added as the Bin's single child. drawingCanvas is assigned only here, so
 * the constructor must call Build before subscribing to its expose event.
 */
namespace WaveEditor.GTK.Controls
{
	public partial class CurvesEditor
	{
		private global::Gtk.HBox container;
		
		private global::WaveEditor.GTK.Controls.Drawables.DrawableObjectManager drawingCanvas;
		
		protected virtual void Build ()
		{
			global::Stetic.Gui.Initialize (this);
			global::Stetic.BinContainer.Attach (this);
			this.Name = "WaveEditor.GTK.Controls.CurvesEditor";
			this.container = new global::Gtk.HBox ();
			this.container.Name = "container";
			this.container.Spacing = 6;
			this.drawingCanvas = new global::WaveEditor.GTK.Controls.Drawables.DrawableObjectManager ();
			this.drawingCanvas.Name = "drawingCanvas";
			this.container.Add (this.drawingCanvas);
			global::Gtk.Box.BoxChild w1 = ((global::Gtk.Box.BoxChild)(this.container [this.drawingCanvas]));
			w1.Position = 0;
			this.Add (this.container);
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			// The children are shown, but the editor itself stays hidden until a caller shows it.
			this.Hide ();
		}
	}
}
