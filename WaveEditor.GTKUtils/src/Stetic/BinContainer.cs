namespace Stetic
{
	/// <summary>
	/// Lays out the one child of a Stetic-built Gtk.Bin. A plain Gtk.Bin neither asks its child
	/// for a size nor gives it one, so the bin takes the child's requisition as its own and hands
	/// its allocation on to the child.
	/// </summary>
	internal class BinContainer
	{
		private Gtk.Widget child;
		
		/// <summary>
		/// Hooks a new container to the bin; called from Build before the child is added.
		/// </summary>
		public static BinContainer Attach (Gtk.Bin bin)
		{
			BinContainer bc = new BinContainer ();
			bin.SizeRequested += new Gtk.SizeRequestedHandler (bc.OnSizeRequested);
			bin.SizeAllocated += new Gtk.SizeAllocatedHandler (bc.OnSizeAllocated);
			bin.Added += new Gtk.AddedHandler (bc.OnAdded);
			bin.Removed += new Gtk.RemovedHandler (bc.OnRemoved);
			return bc;
		}
		
		private void OnSizeRequested (object sender, Gtk.SizeRequestedArgs args)
		{
			if (this.child != null) {
				args.Requisition = this.child.SizeRequest ();
			}
		}
		
		private void OnSizeAllocated (object sender, Gtk.SizeAllocatedArgs args)
		{
			if (this.child != null) {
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
