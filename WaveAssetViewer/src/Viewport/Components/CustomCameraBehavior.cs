/*
 * Orbits a 3D camera around a LookAt point by left-mouse drag, keeping yaw (theta), pitch (phi)
 * and a signed distance (zoom) as state. Update polls the mouse each frame. Orbit, Pan, Zoom and
 * OrbitFixed only change that state and set isDirty. The next Update then calls CommitChanges,
 * which turns the state into the camera's position, look direction and up vector, so several
 * changes made between frames are applied together, once.
 */
using System;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveAssetViewer.Viewport.Components
{
    public class CustomCameraBehavior : Behavior
    {
        /// <summary>
        /// Pitch limit used by Orbit, so the camera can never pass straight over or under the
        /// target.
        /// </summary>
        private static readonly float halfPi = (float)(Math.PI / 2.0);

        [RequiredComponent]
        public Camera3D Camera;

        private bool isDragging = false;
        private const float PanScale = 10f;
        private const float OrbitScale = 0.005f;
        private const float ZoomScale = -5.0f;

        private Vector2 pressedPoint = Vector2.Zero;
        private Input input;

        private bool isMouseConnected;

        private MouseState currentMouseState;

        private Vector2 lastMousePosition;

        /// <summary>
        /// Point the camera orbits and looks at; Pan moves it, and CommitChanges adds the rotated
        /// offset to it.
        /// </summary>
        public Vector3 LookAt;
        private float theta;
        private float phi = 0;
        private float zoom = 0;
        private Vector3 mPosition;
        private Vector3 mUp;
        /// <summary>
        /// Set by every state change and by Initialize; cleared by Update right after CommitChanges
        /// runs.
        /// </summary>
        private bool isDirty;

        public CustomCameraBehavior()
        {
        }

        protected override void Update(TimeSpan gameTime)
        {

            HandleInput(0);

            if (this.isDirty)
            {
                this.CommitChanges();
                this.isDirty = false;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Starting view is 9800 units from LookAt, with -0.4 rad pitch and -2.1 rad yaw;
            // setting isDirty makes the first Update place the camera.
            this.zoom = -9800;
            this.phi = -0.4f;
            this.theta = -2.1f;
            this.pressedPoint = Vector2.Zero;
            this.isDragging = false;
            this.isDirty = true;
            
        }

        #region Controls

        private void HandleInput(float amount)
        {
            this.input = WaveServices.Input;
            this.isMouseConnected = this.input.MouseState.IsConnected;
            if (this.isMouseConnected)
            {
                #region Mouse

                this.currentMouseState = this.input.MouseState;
                if (this.currentMouseState.LeftButton == ButtonState.Pressed)
                {
                    // The first pressed frame only records the cursor position, so a drag never
                    // rotates by the jump from wherever the cursor was last seen.
                    if (!this.isDragging)
                    {
                        this.isDragging = true;
                    }
                    else
                    {
                        Vector2 distanceDelta = Vector2.Zero;
                        // Example: the cursor moves from (100, 50) to (110, 60), giving a delta of
                        // (-10, 10); times 0.005 this is a yaw change of -0.05 rad and a pitch
                        // change of 0.05 rad.
                        distanceDelta.X = -this.currentMouseState.X + this.lastMousePosition.X;
                        distanceDelta.Y = this.currentMouseState.Y - this.lastMousePosition.Y;

                        this.Orbit(distanceDelta * OrbitScale);
                    }

                    this.lastMousePosition.X = this.currentMouseState.X;
                    this.lastMousePosition.Y = this.currentMouseState.Y;
                }
                else
                {
                    this.isDragging = false;
                }
                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Sets the distance outright instead of adding to it; the value is the X offset that
        /// CommitChanges rotates, so negative values such as the initial -9800 are expected.
        /// </summary>
        internal void Zoom(float zoom)
        {
            this.zoom = zoom;
            this.isDirty = true;
        }

        public void Pan(Vector2 deltaTransform)
        {
            var vWorldUp = new Vector3(0, 1, 0);
            vWorldUp.Normalize();

            // Vertical pan moves LookAt straight along world Y, whatever the camera pitch.
            var vXzTransformCoord = vWorldUp * deltaTransform.Y;
            Vector3 vXzForward = Camera.Transform.WorldTransform.Forward;
            vXzForward.Normalize();

            // Horizontal pan runs along the axis perpendicular to the camera's forward direction
            // and world up; the -1 reverses the direction of a positive X.
            Vector3 vXzRight = Vector3.Cross(vXzForward, vWorldUp);
            vXzRight = vXzRight * deltaTransform.X * -1f;

            this.LookAt = this.LookAt + vXzRight + vXzTransformCoord;

            this.isDirty = true;
        }

        public void Orbit(Vector2 delta)
        {
            this.theta += delta.X;
            this.phi += delta.Y;

            // Pitch is clamped to [-pi/2, pi/2]; yaw is left unbounded.
            if (this.phi > halfPi)
            {
                this.phi = halfPi;
            }
            else if (this.phi < -halfPi)
            {
                this.phi = -halfPi;
            }

            this.isDirty = true;
        }

        /// <summary>
        /// Sets absolute yaw and pitch with no clamping, unlike Orbit.
        /// </summary>
        public void OrbitFixed(Vector2 delta)
        {
            this.theta = delta.X;
            this.phi = delta.Y;
            this.isDirty = true;
        }

        public void CommitChanges()
        {
            // Set up rotation matrix
            float zoom = this.zoom;
            float pitch;
            float yaw;
            Vector3 lookAt = this.LookAt;
            pitch = this.phi;
            yaw = this.theta;

            // Builds the eye offset (zoom, 0, 0) and the up vector (0, 1, 0), both rotated by
            // pitch about Z and then yaw about Y. With pitch and yaw at 0 and zoom at -9800, the
            // camera sits at LookAt plus (-9800, 0, 0).
            Matrix offsetTranslation = Matrix.CreateTranslation(zoom, 0, 0);
            Matrix upTranslation = Matrix.CreateTranslation(0, 1, 0); //Mover arriba el UpVector
            Matrix rotation = Matrix.CreateRotationZ(pitch) * Matrix.CreateRotationY(yaw);
            Matrix rotatedOffset = offsetTranslation * rotation;
            Matrix rotatedUp = upTranslation * rotation;
            this.mPosition = rotatedOffset.Translation;
            this.mUp = rotatedUp.Translation;

            // Position is set before LookAt so that the orientation is computed from the new
            // position.
            Camera.Transform.Position = this.mPosition + lookAt;
            Camera.Transform.LookAt(lookAt);
            Camera.UpVector = this.mUp;
        }
    }
}
