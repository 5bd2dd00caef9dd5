namespace WaveEngine.Components.Cameras
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Input;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Pans and zooms a 2D camera while it is the scene's active 2D camera: W, S, A and D (or the
    /// arrow keys) pan it, a drag with the right or middle mouse button pulls the view along, and
    /// the mouse wheel or Q and E zoom it out and in.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Cameras")]
    public class FreeCamera2DBehavior : Behavior
    {
        /// <summary>
        /// The smallest scale, so the view never collapses.
        /// </summary>
        private const float MinZoom = 0.1f;

        [RequiredComponent]
        private Transform2D transform;

        [RequiredComponent(false)]
        private Camera2D camera;

        private MouseState lastMouseState;

        /// <summary>
        /// Gets or sets the speed of the pan, in pixels of the screen per second.
        /// </summary>
        [DataMember]
        public float Speed { get; set; }

        /// <summary>
        /// Gets or sets how much the scale changes per second of Q or E, or per wheel step.
        /// </summary>
        [DataMember]
        public float ZoomSpeed { get; set; }

        /// <summary>
        /// Sets the default speeds.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Speed = 400;
            this.ZoomSpeed = 1;
        }

        /// <summary>
        /// Pans and zooms the camera from the input of this frame. The camera's scale is the size
        /// of the world that one pixel shows, so a larger scale shows more of it.
        /// </summary>
        /// <param name="gameTime">The time since the last frame.</param>
        protected override void Update(TimeSpan gameTime)
        {
            Input input = WaveServices.Input;
            MouseState mouse = input.MouseState;
            if (this.RenderManager.ActiveCamera2D == this.camera)
            {
                float seconds = (float)gameTime.TotalSeconds;
                float zoom = this.transform.XScale;
                Vector2 pan = Vector2.Zero;
                KeyboardState keys = input.KeyboardState;
                if (keys.IsConnected)
                {
                    pan.X = FreeCamera3DBehavior.Axis(keys, Keys.D, Keys.Right, Keys.A, Keys.Left) * this.Speed * seconds;
                    pan.Y = FreeCamera3DBehavior.Axis(keys, Keys.S, Keys.Down, Keys.W, Keys.Up) * this.Speed * seconds;
                    zoom -= FreeCamera3DBehavior.Axis(keys, Keys.E, Keys.E, Keys.Q, Keys.Q) * this.ZoomSpeed * seconds;
                }

                if ((mouse.RightButton == ButtonState.Pressed && this.lastMouseState.RightButton == ButtonState.Pressed)
                    || (mouse.MiddleButton == ButtonState.Pressed && this.lastMouseState.MiddleButton == ButtonState.Pressed))
                {
                    pan -= new Vector2(mouse.X - this.lastMouseState.X, mouse.Y - this.lastMouseState.Y);
                }

                if (this.lastMouseState.IsConnected)
                {
                    zoom -= Math.Sign(mouse.Wheel - this.lastMouseState.Wheel) * this.ZoomSpeed * 0.1f;
                }

                zoom = Math.Max(zoom, MinZoom);
                this.transform.Position += pan * this.transform.XScale;
                this.transform.Scale = new Vector2(zoom, zoom);
            }

            this.lastMouseState = mouse;
        }
    }
}
