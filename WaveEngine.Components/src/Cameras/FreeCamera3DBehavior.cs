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
    /// Moves a 3D camera while it is the scene's active 3D camera: W, S, A and D (or the arrow
    /// keys) fly it forward, back, left and right, Q and E down and up; a drag with the left or
    /// right mouse button turns it (yaw and pitch), from the second frame of the drag on, so the
    /// press itself does not.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Cameras")]
    public class FreeCamera3DBehavior : Behavior
    {
        /// <summary>
        /// The highest pitch, a little under a quarter turn, so the view never looks straight up
        /// or down.
        /// </summary>
        private const float MaxPitch = 1.5f;

        [RequiredComponent]
        private Transform3D transform;

        [RequiredComponent(false)]
        private Camera3D camera;

        private MouseState lastMouseState;

        private float yaw;

        private float pitch;

        /// <summary>
        /// Gets or sets the speed of the flight, in units per second.
        /// </summary>
        [DataMember]
        public float Speed { get; set; }

        /// <summary>
        /// Gets or sets the turn per pixel of mouse drag, in radians.
        /// </summary>
        [DataMember]
        public float RotationSpeed { get; set; }

        /// <summary>
        /// Sets the default speeds.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Speed = 10;
            this.RotationSpeed = 0.005f;
        }

        /// <summary>
        /// Takes the yaw and pitch of the camera's starting direction.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Vector3 forward = this.transform.WorldTransform.Forward;
            this.yaw = (float)Math.Atan2(-forward.X, -forward.Z);
            this.pitch = (float)Math.Asin(MathHelper.Clamp(forward.Y, -1, 1));
        }

        /// <summary>
        /// Turns and moves the camera from the input of this frame.
        /// </summary>
        /// <param name="gameTime">The time since the last frame.</param>
        protected override void Update(TimeSpan gameTime)
        {
            Input input = WaveServices.Input;
            MouseState mouse = input.MouseState;
            if (this.RenderManager.ActiveCamera3D == this.camera)
            {
                if ((mouse.LeftButton == ButtonState.Pressed && this.lastMouseState.LeftButton == ButtonState.Pressed)
                    || (mouse.RightButton == ButtonState.Pressed && this.lastMouseState.RightButton == ButtonState.Pressed))
                {
                    this.yaw -= (mouse.X - this.lastMouseState.X) * this.RotationSpeed;
                    this.pitch = MathHelper.Clamp(this.pitch - ((mouse.Y - this.lastMouseState.Y) * this.RotationSpeed), -MaxPitch, MaxPitch);
                    this.transform.Orientation = Quaternion.CreateFromYawPitchRoll(this.yaw, this.pitch, 0);
                }

                KeyboardState keys = input.KeyboardState;
                if (keys.IsConnected)
                {
                    Matrix world = this.transform.WorldTransform;
                    Vector3 direction = (Axis(keys, Keys.W, Keys.Up, Keys.S, Keys.Down) * world.Forward)
                        + (Axis(keys, Keys.D, Keys.Right, Keys.A, Keys.Left) * world.Right)
                        + (Axis(keys, Keys.E, Keys.E, Keys.Q, Keys.Q) * Vector3.UnitY);
                    if (direction != Vector3.Zero)
                    {
                        direction.Normalize();
                        this.transform.Position += direction * this.Speed * (float)gameTime.TotalSeconds;
                    }
                }
            }

            this.lastMouseState = mouse;
        }

        /// <summary>
        /// Gets 1 while a key of the positive pair is held, -1 for the negative pair, else 0.
        /// </summary>
        /// <param name="keys">The keyboard.</param>
        /// <param name="positive">The key of the positive direction.</param>
        /// <param name="positiveAlternative">Its other key.</param>
        /// <param name="negative">The key of the negative direction.</param>
        /// <param name="negativeAlternative">Its other key.</param>
        /// <returns>The direction.</returns>
        internal static float Axis(KeyboardState keys, Keys positive, Keys positiveAlternative, Keys negative, Keys negativeAlternative)
        {
            float value = 0;
            if (keys.IsKeyPressed(positive) || keys.IsKeyPressed(positiveAlternative))
            {
                value++;
            }

            if (keys.IsKeyPressed(negative) || keys.IsKeyPressed(negativeAlternative))
            {
                value--;
            }

            return value;
        }
    }
}
