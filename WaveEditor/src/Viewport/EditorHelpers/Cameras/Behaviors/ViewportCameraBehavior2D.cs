/*
 * Pans and zooms a 2D editor camera from the mouse each frame. Update hands off to HandleInput,
 * which reads the entity's current scale as the zoom level and clears the pending position offset.
 * HandleMouse then adds wheel zoom and drag panning to that offset, and HandleInput moves the
 * transform once. The previous mouse state is kept between frames so wheel and cursor changes are
 * measured as differences. The viewport centre follows screen size changes so that zooming can
 * pull toward the cursor.
 */
using System;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Managers;
using WaveEngine.Common.Helpers;

namespace WaveEditor.Viewport.EditorHelpers.Cameras.Behaviors
{
    public class ViewportCameraBehavior2D : Behavior
    {
        #region Non-Serialized Properties

        [RequiredComponent]
        public Camera2D Camera;

        [RequiredComponent]
        private Transform2D transform2D;

        private Input input;
        /// <summary>
        /// Divisor that turns a raw wheel change into a zoom step, so a wheel change of 1 gives a
        /// step of 0.1.
        /// </summary>
        private float wheelFactor = 10;
        private bool isDragging;
        private float speed = 200.0f;

        float timeDifference;

        Vector2 positionDelta;

        MouseState currentMouseState;

        MouseState lastMouseState;

        float zoomLevel;

        Vector2 zoom;

        Vector2 viewportCenter;

        Vector2 cursorPosition;
        #endregion Non-Serialized Properties

        #region Constructor
        public ViewportCameraBehavior2D()
            : base("ViewportCameraBehavior2D", FamilyType.Application)
        {
            this.isDragging = false;
            this.zoomLevel = 1.0f;
            this.cursorPosition = Vector2.Zero;
            this.viewportCenter = new Vector2(WaveServices.Platform.ScreenWidth / 2, WaveServices.Platform.ScreenHeight / 2);

            // Removing the handler before adding it keeps this instance subscribed at most once.
            WaveServices.Platform.OnScreenSizeChanged -= this.OnScreenSizeChanged;
            WaveServices.Platform.OnScreenSizeChanged += this.OnScreenSizeChanged;
        }
        #endregion Constructor

        #region Public Properties

        public float Speed
        {
            get
            {
                return this.speed;
            }
            set
            {
                this.speed = value;
            }
        }
        #endregion Public Properties

        #region Private Methods
        void OnScreenSizeChanged(object sender, SizeEventArgs e)
        {
            this.viewportCenter.X = WaveServices.Platform.ScreenWidth / 2;
            this.viewportCenter.Y = WaveServices.Platform.ScreenHeight / 2;
        }

        protected override void Update(TimeSpan gameTime)
        {
            // The TotalSeconds of the frame's TimeSpan is passed down as the time step.
            this.timeDifference = (float)(gameTime.TotalSeconds);

            this.HandleInput(this.timeDifference);
        }

        void HandleInput(float amount)
        {
            this.input = WaveServices.Input;

            // Zoom is read again from the transform each frame, so scale changes made elsewhere
            // are picked up before the wheel adjusts them.
            this.zoom = this.transform2D.Scale;
            this.zoomLevel = zoom.X;
            // The offset is reset here so that offsets from earlier frames are never applied
            // twice.
            this.positionDelta = Vector2.Zero;

            if (this.input.MouseState.IsConnected)
            {
                this.currentMouseState = this.input.MouseState;

                if (this.Camera.IsActive)
                {
                    this.HandleMouse(amount);
                }

                // The previous state is stored even while the camera is inactive. The first active
                // frame then measures one frame of wheel or cursor movement, not a jump that built
                // up in the meantime.
                this.lastMouseState = this.currentMouseState;
            }

            // All mouse offsets are applied in one position change here, after HandleMouse has
            // finished adding to them.
            if (this.Camera.IsActive && this.positionDelta != Vector2.Zero)
            {
                this.transform2D.Position += this.positionDelta;
            }
        }

        void HandleMouse(float amount)
        {
            if (this.currentMouseState.Wheel != this.lastMouseState.Wheel)
            {
                // The difference is negated, so a falling wheel value gives a positive step that
                // grows the scale. For example, wheel 5 then 4 gives increasing = 1 and value =
                // 1/10 = 0.1.
                var increasing = -(this.currentMouseState.Wheel - this.lastMouseState.Wheel);
                var value = increasing / this.wheelFactor;

                // A step that would take the scale to 0.1 or below is dropped, and scale and
                // position stay as they were.
                if (this.zoomLevel + value > 0.1f)
                {
                    this.cursorPosition.X = this.currentMouseState.X;
                    this.cursorPosition.Y = this.currentMouseState.Y;
                    // Shifts the camera by a share of the cursor's offset from the centre, equal
                    // to increasing/10. With centre (400, 300), cursor (500, 300) and increasing
                    // 1, the shift is (-100, 0)/10 = (-10, 0).
                    var diference = (this.viewportCenter - this.cursorPosition) / (this.wheelFactor / increasing);

                    this.positionDelta.X += diference.X;
                    this.positionDelta.Y += diference.Y;

                    this.zoomLevel += value;
                    this.zoom.X = this.zoomLevel;
                    this.zoom.Y = this.zoomLevel;

                    this.Camera.Transform.Scale = this.zoom;
                }
            }

            if ((this.currentMouseState.RightButton == ButtonState.Pressed) ||
                (this.currentMouseState.MiddleButton == ButtonState.Pressed))
            {
                // The first pressed frame only starts the drag and changes the cursor. Movement is
                // taken from the next frame on, when lastMouseState holds a position from the same
                // drag.
                if (this.isDragging)
                {
                    float dX = this.currentMouseState.X - this.lastMouseState.X;
                    float dY = this.currentMouseState.Y - this.lastMouseState.Y;

                    // The camera moves against the mouse, scaled by the zoom, so the content
                    // follows the cursor. Moving the mouse 5 px right at zoom 2 moves the position
                    // 10 units left.
                    this.positionDelta.X -= dX * this.zoomLevel;
                    this.positionDelta.Y -= dY * this.zoomLevel;
                }
                else
                {
                    this.isDragging = true;

                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.Pan));
                }
            }
            else
            {
                // Releasing both buttons ends the drag, so the next press starts fresh.
                this.isDragging = false;
            }
        }

        void HandleKeyboard(float amount)
        {
            KeyboardState keyboard = this.input.KeyboardState;

            if (keyboard.S == ButtonState.Pressed)
            {
                this.positionDelta.Y += amount * this.speed * this.zoomLevel;
            }
            else if (keyboard.W == ButtonState.Pressed)
            {
                this.positionDelta.Y -= amount * this.speed * this.zoomLevel;
            }

            if (keyboard.A == ButtonState.Pressed)
            {
                this.positionDelta.X -= amount * this.speed * this.zoomLevel;
            }
            else if (keyboard.D == ButtonState.Pressed)
            {
                this.positionDelta.X += amount * this.speed * this.zoomLevel;
            }
        }
        #endregion Private Methods
    }
}
