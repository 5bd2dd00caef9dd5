/*
 * Base class for shapes painted on a GTK DrawingArea that track pointer state and can be dragged.
 * The owner feeds input through HaveBeenPressed, HaveBeenMoved, HaveBeenReleased and HaveBeenLeft,
 * either directly or through the Gtk handler wrappers. These methods update State and raise the
 * public events through virtual hooks that subclasses may override. A press records where the
 * object and the mouse started; later left-button motion moves Position by the mouse offset,
 * clamped to EffectiveArea. Hit testing relies on ObjectArea, which subclasses set in Draw.
 */
namespace WaveEditor.GTK.Controls.Drawables
{
    using System;
    using Cairo;
    using Extensions;
    using Gdk;
    using Gtk;
    using Point = Cairo.Point;
    using Rectangle = Cairo.Rectangle;

    public abstract class DrawableObject
    {
        /// <summary>
        /// Position when the current press began; null whenever no press is in progress.
        /// </summary>
        private PointD? motionObjectPoint;

        /// <summary>
        /// Mouse coordinates at the current press; drag offsets are measured from here.
        /// </summary>
        private PointD? motionMousePoint;

        private PointD position;

        /// <summary>
        /// Button number of the current press; motion drags the object only when this is the left
        /// button.
        /// </summary>
        private uint? currentEventButton;

        /// <summary>
        /// The manager sorts higher values first, both for hit testing and for paint order among
        /// inactive objects.
        /// </summary>
        public int Priority { get; set; } = Int32.MinValue;

        public DrawableObject() => this.State = DrawableState.None;

        public Cairo.PointD Position
        {
            get => this.position;
            set
            {
                // A redraw is queued only when the value actually changes, so repeated equal
                // assignments cost nothing.
                if (!this.position.Equals(value))
                {
                    this.position = value;
                    this.QueueDraw();
                }
            }
        }

        public Gdk.Size Size { get; set; }

        public Rectangle ObjectArea { get; protected set; }

        public Rectangle ContainerArea { get; set; }

        public DrawableState State { get; private set; }

        public DrawingArea Parent { get; set; }

        /// <summary>
        /// Uses ContainerArea unless it is the default rectangle; in that case Parent must be set,
        /// because its Allocation is read.
        /// </summary>
        public Rectangle EffectiveArea => this.ContainerArea != default(Rectangle) ?
            this.ContainerArea :
            new Rectangle(
                this.Parent.Allocation.X,
                this.Parent.Allocation.Y,
                this.Parent.Allocation.Width,
                this.Parent.Allocation.Height);

        public bool DebugEnabled { get; set; }

        public abstract void Draw(Cairo.Context context);

        public event EventHandler<Gdk.EventButton> OnButtonPress;

        public event EventHandler<Gdk.EventButton> OnButtonReleased;

        public event EventHandler<Gdk.EventMotion> OnHovered;

        public event EventHandler<Gdk.EventMotion> OnMouseLeave;

        public event EventHandler<Gdk.EventMotion> OnDragging;

        /// <summary>
        /// Coordinates are truncated to int, and RectangleExtensions.Contains includes the edges,
        /// so a point exactly on the border counts as a hit.
        /// </summary>
        public virtual bool IsCollidingWith(double x, double y)
        {
            var point = new Point((int)x, (int)y);
            return this.ObjectArea.Contains(point);
        }

        /// <summary>
        /// Passing null restores the parent's default cursor; with no Parent, nothing happens.
        /// </summary>
        public void SetCursor(CursorType? cursorType)
        {
            if (cursorType.HasValue)
            {
                this.Parent?.SetCursor(cursorType.Value);
            }
            else
            {
                this.Parent?.ResetCursor();
            }
        }

        /// <summary>
        /// Overrides should call base, otherwise the matching public event is no longer raised.
        /// </summary>
        protected virtual void Pressed(Gdk.EventButton @event) => this.OnButtonPress?.Invoke(this, @event);

        protected virtual void Released(Gdk.EventButton @event) => this.OnButtonReleased?.Invoke(this, @event);

        protected virtual void Hovered(Gdk.EventMotion @event) => this.OnHovered?.Invoke(this, @event);

        protected virtual void Dragging(Gdk.EventMotion @event) => this.OnDragging?.Invoke(this, @event);

        protected virtual void MouseLeaving(Gdk.EventMotion @event) => this.OnMouseLeave?.Invoke(this, @event);

        internal void ButtonPressEventHandler(object o, Gtk.ButtonPressEventArgs args) => this.HaveBeenPressed(args.Event);

        /// <summary>
        /// A press outside ObjectArea is ignored and leaves State and the saved points unchanged.
        /// </summary>
        internal void HaveBeenPressed(Gdk.EventButton args)
        {
            if (!this.IsCollidingWith(args.X, args.Y))
            {
                return;
            }

            this.currentEventButton = args.Button;
            this.motionObjectPoint = this.Position;
            this.motionMousePoint = new PointD(args.X, args.Y);
            this.State = DrawableState.Pressed;

            this.Pressed(args);
        }

        internal void ButtonReleaseEventHandler(object o, Gtk.ButtonReleaseEventArgs args) => this.HaveBeenReleased(args.Event);

        /// <summary>
        /// Every release resets the drag state, wherever the pointer is, before raising
        /// OnButtonReleased.
        /// </summary>
        internal void HaveBeenReleased(Gdk.EventButton args)
        {
            this.Reset();

            this.Released(args);
        }

        internal void MotionNotifyEventHandler(object o, Gtk.MotionNotifyEventArgs @event) => this.HaveBeenMoved(@event.Event);

        /// <summary>
        /// Dragging takes precedence: while the left button holds a Pressed or Dragging object, the
        /// hit test is skipped so the object follows the mouse even outside its area. Otherwise the
        /// state becomes Hovered or None depending on the hit test.
        /// </summary>
        internal void HaveBeenMoved(Gdk.EventMotion @event)
        {
            if (this.currentEventButton?.IsLeftButton() == true)
            {
                if (this.State == DrawableState.Pressed || this.State == DrawableState.Dragging)
                {
                    this.State = DrawableState.Dragging;
                    this.ApplyDragging(@event);
                    this.Dragging(@event);

                    return;
                }
            }

            if (!this.IsCollidingWith(@event.X, @event.Y))
            {
                // OnMouseLeave fires only on the transition away from a non-None state, not on
                // every motion outside the shape.
                if (this.State != DrawableState.None)
                {
                    this.MouseLeaving(@event);
                }

                this.State = DrawableState.None;

                return;
            }

            this.State = DrawableState.Hovered;
            this.Hovered(@event);
        }

        /// <summary>
        /// The reset happens without raising any event.
        /// </summary>
        internal void HaveBeenLeft() => this.Reset();

        /// <summary>
        /// Example: a press at mouse (100,50) with Position (90,40), then a move to (130,45), gives
        /// an offset of (30,-5) and a new position of (120,35) before clamping. X is clamped to the
        /// whole area width, while Y loses ObjectArea.Height so the bottom of the shape stays
        /// inside.
        /// </summary>
        private void ApplyDragging(Gdk.EventMotion args)
        {
            if (!this.motionMousePoint.HasValue || !this.motionObjectPoint.HasValue)
            {
                return;
            }

            var motionOffsetX = args.X - this.motionMousePoint.Value.X;
            var motionOffsetY = args.Y - this.motionMousePoint.Value.Y;

            var motionNewX = this.motionObjectPoint.Value.X + motionOffsetX;
            var motionNewY = this.motionObjectPoint.Value.Y + motionOffsetY;

            var picX = motionNewX.Clamp(
                this.EffectiveArea.X,
                this.EffectiveArea.X + this.EffectiveArea.Width);
            var picY = motionNewY.Clamp(
                this.EffectiveArea.Y,
                this.EffectiveArea.Y + this.EffectiveArea.Height - this.ObjectArea.Height);

            this.Position = new PointD(picX, picY);
        }

        private void QueueDraw() => this.Parent?.QueueDraw();

        private void Reset()
        {
            this.currentEventButton = default(uint?);
            this.State = DrawableState.None;
            this.motionMousePoint = default(PointD?);
            this.motionObjectPoint = default(PointD?);
        }
    }
}
