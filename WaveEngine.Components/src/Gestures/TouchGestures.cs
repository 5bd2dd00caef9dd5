namespace WaveEngine.Components.Gestures
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Input;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Physics2D;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Tells when a touch (or the mouse) goes down on the entity's 2D collider, as seen through
    /// the scene's active 2D camera. The sender of the event is the entity.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Gestures")]
    public class TouchGestures : Behavior
    {
        [RequiredComponent(false)]
        private Collider2D collider;

        /// <summary>
        /// Whether a touch was down on the last update.
        /// </summary>
        private bool wasTouching;

        /// <summary>
        /// Initializes a new instance of the <see cref="TouchGestures"/> class.
        /// </summary>
        public TouchGestures()
            : base("TouchGestures")
        {
        }

        /// <summary>
        /// Occurs when a touch goes down on the entity.
        /// </summary>
        public event EventHandler<GestureEventArgs> TouchPressed;

        /// <summary>
        /// Raises <see cref="TouchPressed"/> when a new touch falls inside the collider.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            TouchPanelState touches = WaveServices.Input.TouchPanelState;
            bool touching = touches.Count > 0;
            Camera2D camera = this.RenderManager.ActiveCamera2D;

            if (touching && !this.wasTouching && camera != null)
            {
                var screen = new Vector3(touches.First().Position.X, touches.First().Position.Y, 0);
                Vector3 world;
                camera.Unproject(ref screen, out world);
                var position = new Vector2(world.X, world.Y);

                if (this.collider.Contain(position))
                {
                    this.TouchPressed?.Invoke(this.Owner, new GestureEventArgs(position));
                }
            }

            this.wasTouching = touching;
        }
    }
}
