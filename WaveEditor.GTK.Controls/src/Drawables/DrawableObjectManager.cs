/*
 * A GTK DrawingArea that owns a list of DrawableObject instances, paints them on expose and routes
 * mouse input to them. A press picks the first hit object in GetOrderedObjects order and makes it
 * active. It then subscribes that object's handlers to the widget's own motion, press and release
 * events, so later input goes straight to it. A release, or leaving the widget while still merely
 * pressed, unsubscribes the object and clears it. With no active object, every motion is forwarded
 * to all objects for hover tracking, and every motion queues a redraw.
 */
namespace WaveEditor.GTK.Controls.Drawables
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Cairo;
    using Extensions;

    [ToolboxItem(true)]
    public sealed class DrawableObjectManager : Gtk.DrawingArea
    {
        /// <summary>
        /// The object currently receiving input through subscribed handlers; null when none is
        /// held.
        /// </summary>
        private DrawableObject activeObject;

        public DrawableObjectManager()
            : this(Enumerable.Empty<DrawableObject>()) { }

        public DrawableObjectManager(IEnumerable<DrawableObject> objects)
        {
            if (objects == null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            this.Objects = new List<DrawableObject>();

            foreach (var drawable in objects)
            {
                this.AddObject(drawable);
            }

            // Requests every event mask so motion, crossing and button events reach the overrides
            // below.
            this.AddEvents((int)Gdk.EventMask.AllEventsMask);
        }

        public List<DrawableObject> Objects { get; private set; }

        public void AddObject(DrawableObject @object)
        {
            // Any held object is released first, so its handlers are unsubscribed before the list
            // changes.
            this.ReleaseActiveObject();
            @object.Parent = this;
            this.Objects.Add(@object);
        }

        public void RemoveObject(DrawableObject @object)
        {
            this.ReleaseActiveObject();
            // Clearing Parent stops the removed object from queuing redraws or changing the cursor
            // here.
            @object.Parent = null;
            this.Objects.Remove(@object);
        }

        protected override bool OnExposeEvent(Gdk.EventExpose evnt)
        {
            using (var context = Gdk.CairoHelper.Create(this.GdkWindow))
            {
                // Drawing follows the same ordering as hit testing, so the active object is
                // painted last, on top of the rest.
                var orderedObjects = this.GetOrderedObjects();

                foreach (var drawableObject in orderedObjects)
                {
                    drawableObject.Draw(context);
                }
            }

            return base.OnExposeEvent(evnt);
        }

        protected override bool OnLeaveNotifyEvent(Gdk.EventCrossing evnt)
        {
            // Only a Pressed object is released on leave. A Dragging one stays active and keeps
            // receiving motion until the button is released.
            if (this.activeObject?.State == DrawableState.Pressed)
            {
                this.activeObject.HaveBeenLeft();
                this.ReleaseActiveObject();
            }

            return base.OnLeaveNotifyEvent(evnt);
        }

        protected override bool OnButtonReleaseEvent(Gdk.EventButton evnt)
        {
            if (this.activeObject != null)
            {
                this.activeObject.HaveBeenReleased(evnt);
                this.ReleaseActiveObject();
            }

            return base.OnButtonReleaseEvent(evnt);
        }

        protected override bool OnButtonPressEvent(Gdk.EventButton evnt)
        {
            // The first colliding object in order wins and the loop stops, so overlapping objects
            // below it get nothing.
            var orderedObjects = this.GetOrderedObjects();

            foreach (var drawableObject in orderedObjects)
            {
                if (drawableObject.IsCollidingWith(evnt.X, evnt.Y))
                {
                    this.activeObject = drawableObject;
                    this.MotionNotifyEvent += drawableObject.MotionNotifyEventHandler;
                    this.ButtonPressEvent += drawableObject.ButtonPressEventHandler;
                    this.ButtonReleaseEvent += drawableObject.ButtonReleaseEventHandler;

                    // The subscription above serves later events; this direct call delivers the
                    // current press to the object.
                    drawableObject.HaveBeenPressed(evnt);

                    break;
                }
            }

            return base.OnButtonPressEvent(evnt);
        }

        protected override bool OnMotionNotifyEvent(Gdk.EventMotion evnt)
        {
            // When an object is active, motion reaches it through the subscribed MotionNotifyEvent
            // handler rather than through this loop.
            if (this.activeObject == null)
            {
                foreach (var drawableObject in this.GetOrderedObjects())
                {
                    drawableObject.HaveBeenMoved(evnt);
                }
            }

            this.QueueDraw();

            return base.OnMotionNotifyEvent(evnt);
        }

        /// <summary>
        /// OrderBy on a bool puts false first, so inactive objects come before the active one, each
        /// group by descending Priority. Example: with priorities 5 and 1 and nothing active, the
        /// order is 5, then 1.
        /// </summary>
        private System.Linq.IOrderedEnumerable<DrawableObject> GetOrderedObjects()
        {
            return this.Objects.OrderBy(o => o.Equals(this.activeObject))
                               .ThenByDescending(o => o.Priority);
        }

        /// <summary>
        /// Unsubscribes the same three handlers that OnButtonPressEvent added, so an object is
        /// never left wired to the widget after release.
        /// </summary>
        private void ReleaseActiveObject()
        {
            if (this.activeObject != null)
            {
                this.MotionNotifyEvent -= this.activeObject.MotionNotifyEventHandler;
                this.ButtonPressEvent -= this.activeObject.ButtonPressEventHandler;
                this.ButtonReleaseEvent -= this.activeObject.ButtonReleaseEventHandler;
                this.activeObject = null;
            }
        }
    }
}
