namespace Stetic
{
	/// <summary>
	/// Lays out the one child of a Stetic-built Gtk.Bin. A plain Gtk.Bin neither asks its child
	/// for a size nor gives it one, so the bin takes the child's requisition as its own and hands
	/// its allocation on to the child; a bin with a window of its own (an event box) places its
	/// child in that window itself. A UI manager given to it lends its accelerators to the window
	/// that holds the bin.
	/// </summary>
	internal class BinContainer
	{
		private Gtk.Bin bin;
		private Gtk.Widget child;
		private Gtk.UIManager uimanager;
		
		/// <summary>
		/// Hooks a new container to the bin; called from Build before the child is added.
		/// </summary>
		public static BinContainer Attach (Gtk.Bin bin)
		{
			BinContainer bc = new BinContainer ();
			bc.bin = bin;
			bin.SizeRequested += new Gtk.SizeRequestedHandler (bc.OnSizeRequested);
			bin.SizeAllocated += new Gtk.SizeAllocatedHandler (bc.OnSizeAllocated);
			bin.Added += new Gtk.AddedHandler (bc.OnAdded);
			bin.Removed += new Gtk.RemovedHandler (bc.OnRemoved);
			return bc;
		}
		
		/// <summary>
		/// Keeps the bin's UI manager until its child is realized, then adds the manager's
		/// accelerators to the child's window; called from Build after the child is added.
		/// </summary>
		public void SetUiManager (Gtk.UIManager uim)
		{
			this.uimanager = uim;
			this.child.Realized += new System.EventHandler (this.OnRealized);
		}
		
		private void OnRealized (object sender, System.EventArgs args)
		{
			Gtk.Window window = this.child.Toplevel as Gtk.Window;
			if (this.uimanager != null && window != null) {
				window.AddAccelGroup (this.uimanager.AccelGroup);
				this.uimanager = null;
			}
		}
		
		private void OnSizeRequested (object sender, Gtk.SizeRequestedArgs args)
		{
			if (this.child != null) {
				args.Requisition = this.child.SizeRequest ();
			}
		}
		
		private void OnSizeAllocated (object sender, Gtk.SizeAllocatedArgs args)
		{
			if (this.child != null && (this.bin.WidgetFlags & Gtk.WidgetFlags.NoWindow) != 0) {
				this.child.Allocation = args.Allocation;
			}
		}
		
		private void OnAdded (object sender, Gtk.AddedArgs args)
		{
			this.child = args.Widget;
		}
		
		private void OnRemoved (object sender, Gtk.RemovedArgs args)
		{
			if (this.child == args.Widget) {
				this.child = null;
			}
		}
	}
}
