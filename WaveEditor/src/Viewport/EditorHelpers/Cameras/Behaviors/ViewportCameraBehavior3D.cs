/*
 * A WaveEngine behavior that drives an editor viewport camera from mouse and keyboard each frame
 * while the camera is active, or plays a one-second move to a preset or entity view instead.
 * Update reloads the working position from Transform. HandleInput then applies the wheel dolly,
 * right-drag rotation with WASD flying in perspective, middle-drag panning, preset-view keys and
 * projection keys, writing the result to the camera transform. ConfigureView and ZoomEntity only
 * set targets and start the animation, and AnimationCamera interpolates toward them and snaps at
 * the end. The previous mouse and keyboard states are kept to compute deltas and to detect each
 * key press once. Cursor, projection and view changes are announced through the editor messenger.
 */
using System;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.GTK.Controls;
using WaveEditor.Viewport.EditorHelpers.Cameras.Components;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Animation;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveEditor.Viewport.EditorHelpers.Cameras.Behaviors
{
    public class ViewportCameraBehavior3D : Behavior
    {
        [RequiredComponent(false)]
        public OrthogonalCamera3D Camera;

        [RequiredComponent]
        public Transform3D Transform;

        private MouseState currentMouseState;

        /// <summary>
        /// Used as the look-ahead distance for the starting look-at point during animation and as
        /// the stand-off distance in ZoomEntity. It is also the initial and fallback value of zoom.
        /// </summary>
        private const float DefaultZoom = 5.0f;

        /// <summary>
        /// Bound in both directions on the X rotation in UpdateOrientation.
        /// </summary>
        private const float MaxPitch = 1.4922562f;

        /// <summary>
        /// Length of the camera position vector, refreshed on each wheel step. Preset views scale
        /// their direction by it, and perspective panning scales by the current distance divided by
        /// it.
        /// </summary>
        private float zoom;

        private Input input;
        private bool isDragging;
        private bool isMouseConnected;

        /// <summary>
        /// Multiplied by the mouse delta to give yaw and pitch; at 0.004, a 100-unit mouse move
        /// changes the rotation by 0.4.
        /// </summary>
        private float rotationSpeed = 0.004f;

        private KeyboardState keyboardState;
        private KeyboardState lastKeyboardState;
        private MouseState lastMouseState;

        private bool moveBack;
        private bool moveForward;
        private bool moveLeft;
        private bool moveRight;

        /// <summary>
        /// Working copy of the camera position. Update reloads it from Transform every frame, and
        /// the wheel, fly and pan code edit it before writing it to Camera.Transform.
        /// </summary>
        private Vector3 position;
        /// <summary>
        /// Each frame moves speed times the elapsed seconds along the chosen axis, so 10 with a
        /// 0.016 s frame moves 0.16.
        /// </summary>
        private float speed = 10;

        /// <summary>
        /// The mouse delta since the previous frame, refreshed only while a mouse button is held.
        /// </summary>
        private float xDifference;
        private float yDifference;

        public ViewportCameraBehavior3D()
            : base("ViewportCameraBehavior3D", FamilyType.PriorityBehavior)
        {
            this.isDragging = false;
            this.Camera = null;
        }

        public bool IsAnimating
        {
            get
            {
                return this.isAnimating;
            }

            // Assigning either value restarts the one-second timer, and ConfigureView and
            // ZoomEntity rely on this when they set it to true.
            set
            {
                this.isAnimating = value;
                this.animationTime = TimeSpan.FromSeconds(1);
            }
        }

        public float RotationSpeed
        {
            get
            {
                return rotationSpeed;
            }

            set
            {
                rotationSpeed = value;
            }
        }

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

        protected override void Initialize()
        {
            this.xDifference = 0;
            this.yDifference = 0;
            this.isDragging = false;
            this.zoom = DefaultZoom;
            // The value taken here from Camera.Position is replaced by Transform.Position at the
            // start of every Update.
            this.position = this.Camera.Position;
        }

        protected override void Update(TimeSpan gameTime)
        {
            this.position = this.Transform.Position;
            this.input = WaveServices.Input;
            // With no mouse connected nothing else runs, including the keyboard shortcuts and any
            // running animation, because both sit inside this check.
            this.isMouseConnected = input.MouseState.IsConnected;

            if (this.isMouseConnected)
            {
                this.currentMouseState = input.MouseState;
                // When the camera is inactive the mouse state is still stored below, so the first
                // active frame does not see a jump built up while inactive.
                if (this.Camera.IsActive)
                {
                    if (this.isAnimating)
                    {
                        this.AnimationCamera(gameTime);
                    }
                    else
                    {
                        // The frame's TimeSpan, converted to seconds, becomes the amount that
                        // scales WASD movement.
                        this.HandleInput((float)gameTime.TotalSeconds);
                    }
                }

                this.lastMouseState = this.currentMouseState;
            }
        }

        private void HandleInput(float amount)
        {
            if (this.currentMouseState.Wheel != this.lastMouseState.Wheel)
            {
                // The wheel moves the camera against its delta along Forward. For example, a wheel
                // value going from 120 to 240 gives delta -120 and adds 120 times Forward to the
                // position.
                int delta = this.lastMouseState.Wheel - this.currentMouseState.Wheel;
                Vector3 forward = this.Transform.WorldTransform.Forward;
                position.X = this.position.X - (delta * forward.X);
                position.Y = this.position.Y - (delta * forward.Y);
                position.Z = this.position.Z - (delta * forward.Z);
                this.Camera.Transform.Position = position;

                // This local variable shadows the zoom field, which is set through this.zoom
                // below.
                Vector3 zoom = this.Camera.Transform.Position;
                float lengZoom = zoom.Length();
                // Falls back to DefaultZoom when the camera distance is NaN, so preset views never
                // get a NaN distance.
                this.zoom = float.IsNaN(lengZoom) ? DefaultZoom : lengZoom;

                if (this.Camera.CurrentCameraProjection == CameraProjection.Orthogonal)
                {
                    this.Camera.Refresh();
                }
            }

            if ((this.currentMouseState.RightButton == ButtonState.Pressed) ||
                (this.currentMouseState.LeftButton == ButtonState.Pressed) ||
                (this.currentMouseState.MiddleButton == ButtonState.Pressed))
            {
                // Deltas are taken for any held button, but only rotation and panning use them.
                // The left button alone clears the fly flags and leaves isDragging unchanged.
                this.xDifference = this.currentMouseState.X - this.lastMouseState.X;
                this.yDifference = this.currentMouseState.Y - this.lastMouseState.Y;

                if (this.currentMouseState.RightButton == ButtonState.Pressed)
                {
                    if (this.input.KeyboardState.IsConnected &&
                        this.Camera.CurrentCameraProjection == CameraProjection.Perpective)
                    {
                        this.keyboardState = this.input.KeyboardState;
                        this.moveForward = this.keyboardState.W == ButtonState.Pressed;
                        this.moveBack = this.keyboardState.S == ButtonState.Pressed;
                        this.moveLeft = this.keyboardState.A == ButtonState.Pressed;
                        this.moveRight = this.keyboardState.D == ButtonState.Pressed;

                        // WASD flying works only while the right button is held, a keyboard is
                        // connected and the projection is perspective.
                        this.UpdateCameraPosition(amount);
                    }

                    // The first frame of a right-drag only switches the cursor, and rotation
                    // starts on the next frame. Holding the right button also keeps isDragging
                    // true, so a later middle press does not switch the cursor to Pan.
                    if (!this.isDragging)
                    {
                        this.isDragging = true;
                        WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.Rotate));
                    }
                    else
                    {
                        float yaw = -this.xDifference * rotationSpeed;
                        float pitch = -this.yDifference * rotationSpeed;

                        this.UpdateOrientation(yaw, pitch);
                    }
                }
                else
                {
                    // Clearing the flags keeps the pan call to UpdateCameraPosition below from
                    // repeating movement left over from an earlier right-drag.
                    this.moveForward = false;
                    this.moveBack = false;
                    this.moveLeft = false;
                    this.moveRight = false;
                }

                if (this.currentMouseState.MiddleButton == ButtonState.Pressed)
                {
                    if (!this.isDragging)
                    {
                        this.isDragging = true;
                        WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.Pan));
                    }

                    // Projects a point one unit ahead and a point one unit to its right onto the
                    // screen. The screen distance between them, factor, is the number of screen
                    // units one world unit covers at that depth, so dividing the mouse delta by it
                    // turns screen motion into world motion.
                    Vector3 forwardPosition = this.Transform.Position + this.Transform.WorldTransform.Forward;
                    Vector3 projOrigin = this.Camera.Project(ref forwardPosition);
                    Vector2 origin = new Vector2(projOrigin.X, projOrigin.Y);

                    Vector3 side = this.Transform.WorldTransform.Right;
                    side.Normalize();

                    Vector3 localPosition = forwardPosition + side;
                    Vector3 projLocalPos = this.Camera.Project(ref localPosition);
                    Vector2 localOrigin = new Vector2(projLocalPos.X, projLocalPos.Y);

                    Vector2 difference = origin - localOrigin;
                    float factor = difference.Length();

                    // In perspective the shift is also scaled by the camera's current distance
                    // from the origin divided by zoom; for example, a distance of 10 with a zoom
                    // of 5 doubles the pan.
                    if (this.Camera.CurrentCameraProjection == CameraProjection.Perpective)
                    {
                        float distance = this.Camera.Position.Length();
                        position += ((-xDifference / factor) * (distance / zoom)) * this.Transform.WorldTransform.Right;
                        position += ((yDifference / factor) * (distance / zoom)) * this.Transform.WorldTransform.Up;
                    }
                    else
                    {
                        position += ((-xDifference / factor)) * this.Transform.WorldTransform.Right;
                        position += ((yDifference / factor)) * this.Transform.WorldTransform.Up;
                    }

                    // Also applies any WASD flags set above when the right and middle buttons are
                    // held together.
                    this.UpdateCameraPosition(amount);
                }
            }
            else
            {
                // Releasing every button ends the drag, so the next press sends a cursor message
                // again; no message is sent here on release.
                this.isDragging = false;
            }

            this.keyboardState = this.input.KeyboardState;
            // Each shortcut fires once per press: the key is pressed now and was released in the
            // previous handled frame. Only the first matching view key in this chain acts in a
            // frame.
            if (keyboardState.IsKeyPressed(WaveEngine.Common.Input.Keys.C) &&
                lastKeyboardState.IsKeyReleased(WaveEngine.Common.Input.Keys.C))
            {
                this.ConfigureView(CameraView.Top);
            }
            else if (keyboardState.IsKeyPressed(WaveEngine.Common.Input.Keys.Number1) &&
                     lastKeyboardState.IsKeyReleased(WaveEngine.Common.Input.Keys.Number1))
            {
                this.ConfigureView(CameraView.Bottom);
            }
            else if (keyboardState.IsKeyPressed(WaveEngine.Common.Input.Keys.Semicolon) &&
                     lastKeyboardState.IsKeyReleased(WaveEngine.Common.Input.Keys.Semicolon))
            {
                this.ConfigureView(CameraView.Left);
            }
            else if (keyboardState.IsKeyPressed(WaveEngine.Common.Input.Keys.Number5) &&
                     lastKeyboardState.IsKeyReleased(WaveEngine.Common.Input.Keys.Number5))
            {
                this.ConfigureView(CameraView.Front);
            }

            // Checked separately from the view keys, so a view change and a projection switch can
            // both happen in the same frame.
            if (keyboardState.IsKeyPressed(WaveEngine.Common.Input.Keys.Number3) &&
                lastKeyboardState.IsKeyReleased(WaveEngine.Common.Input.Keys.Number3))
            {
                Camera.CurrentCameraProjection = CameraProjection.Perpective;
                WaveEditorServices.MessengerService.Send(new ProjectionChangedMessage(ProjectionChangedMessage.CameraProjection.Perpective));
            }
            else if (keyboardState.IsKeyPressed(WaveEngine.Common.Input.Keys.Number7) &&
                     lastKeyboardState.IsKeyReleased(WaveEngine.Common.Input.Keys.Number7))
            {
                Camera.CurrentCameraProjection = CameraProjection.Orthogonal;
                WaveEditorServices.MessengerService.Send(new ProjectionChangedMessage(ProjectionChangedMessage.CameraProjection.Orthogonal));
            }

            // Only updated here, so while animating or inactive it keeps the state of the last
            // handled frame.
            this.lastKeyboardState = this.keyboardState;
        }

        /// <summary>
        /// animationTime counts down from one second, and t is one minus the seconds left; for
        /// example, 0.25 s left gives t = 0.75. Each frame lerps from the current pose rather than
        /// the starting one, so every step covers a fraction of the remaining gap.
        /// </summary>
        private void AnimationCamera(TimeSpan time)
        {
            this.animationTime -= time;
            if (this.animationTime <= TimeSpan.Zero)
            {
                // When time runs out the pose is set exactly to the targets and input handling
                // resumes on the next frame.
                this.position = this.positionTarget;
                this.Camera.Transform.Position = this.positionTarget;
                this.Camera.UpVector = this.upVectorTarget;
                this.Transform.LookAt(this.lookAtTarget);
                this.isAnimating = false;
            }
            else
            {
                var currentPosition = this.Transform.Position;
                // The starting look-at point is DefaultZoom units ahead along the current Forward,
                // whatever the target's actual distance.
                Vector3 lookAtInitial = this.Transform.Position + (this.Transform.WorldTransform.Forward * DefaultZoom);
                var currentUpVector = this.Camera.UpVector;
                var t = 1 - (float)this.animationTime.TotalSeconds;

                this.ease.Ease(t);
                Vector3 lookAt = lookAtInitial;
                Vector3.Lerp(ref lookAt, ref this.lookAtTarget, t, out lookAt);
                this.Transform.LookAt(lookAt);

                Vector3 newPosition = currentPosition;
                Vector3.Lerp(ref newPosition, ref this.positionTarget, t, out newPosition);
                this.Transform.Position = newPosition;

                Vector3 upVector = currentUpVector;
                Vector3.Lerp(ref upVector, ref this.upVectorTarget, t, out upVector);
                this.Camera.UpVector = upVector;
            }
        }

        private bool isAnimating = false;

        private Vector3 positionTarget;

        private Vector3 lookAtTarget;

        private Vector3 upVectorTarget;

        private TimeSpan animationTime;

        private CubicEase ease = new CubicEase()
        {
            EasingMode = EasingMode.EaseInOut,
        };

        private CameraView currentCameraView = CameraView.Free;

        public void ConfigureView(CameraView view)
        {
            // Requests made during an animation are ignored, so a second preset key before the
            // move ends has no effect; ZoomEntity has no such check.
            if (this.IsAnimating)
            {
                return;
            }

            this.IsAnimating = true;
            // The look-at target defaults to the origin. Top and Bottom look straight along Y,
            // parallel to their UnitY up vector, so they aim just off the origin to keep the view
            // direction from being exactly parallel to it.
            this.lookAtTarget = Vector3.Zero;

            // A view with no case here, such as Free, still starts an animation toward whatever
            // position and up targets were last set, looking at the origin.
            switch (view)
            {
                case CameraView.Top:
                    // Targets are a direction times zoom. Single-axis views sit zoom from the
                    // origin, two-axis views zoom times √2 and three-axis views zoom times √3. For
                    // example, Front_Top_Right with zoom 5 lands at (5, 5, 5), about 8.66 away.
                    positionTarget = Vector3.UnitY * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    this.lookAtTarget = new Vector3(0, 0, 0.00001f);
                    break;
                case CameraView.Bottom:
                    positionTarget = -Vector3.UnitY * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    this.lookAtTarget = new Vector3(0, 0, 0.00001f);
                    break;
                case CameraView.Left:
                    positionTarget = -Vector3.UnitX * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Right:
                    positionTarget = Vector3.UnitX * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front:
                    positionTarget = Vector3.UnitZ * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back:
                    positionTarget = -Vector3.UnitZ * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front_Left:
                    positionTarget = (-Vector3.UnitX + Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front_Right:
                    positionTarget = (Vector3.UnitX + Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back_Left:
                    positionTarget = (-Vector3.UnitX + -Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back_Right:
                    positionTarget = (Vector3.UnitX + -Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front_Top:
                    positionTarget = (Vector3.UnitY + Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front_Bottom:
                    positionTarget = (-Vector3.UnitY + Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back_Top:
                    positionTarget = (Vector3.UnitY - Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back_Bottom:
                    positionTarget = (-Vector3.UnitY - Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Top_Left:
                    positionTarget = (-Vector3.UnitX + Vector3.UnitY) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Top_Right:
                    positionTarget = (Vector3.UnitX + Vector3.UnitY) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Bottom_Left:
                    positionTarget = (-Vector3.UnitX - Vector3.UnitY) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Bottom_Right:
                    positionTarget = (Vector3.UnitX - Vector3.UnitY) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front_Top_Left:
                    positionTarget = (-Vector3.UnitX + Vector3.UnitY + Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front_Top_Right:
                    positionTarget = (Vector3.UnitX + Vector3.UnitY + Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front_Bottom_Left:
                    positionTarget = (-Vector3.UnitX - Vector3.UnitY + Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Front_Bottom_Right:
                    positionTarget = (Vector3.UnitX - Vector3.UnitY + Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back_Top_Left:
                    positionTarget = (-Vector3.UnitX + Vector3.UnitY - Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back_Top_Right:
                    positionTarget = (Vector3.UnitX + Vector3.UnitY - Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back_Bottom_Left:
                    positionTarget = (-Vector3.UnitX - Vector3.UnitY - Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
                case CameraView.Back_Bottom_Right:
                    positionTarget = (Vector3.UnitX - Vector3.UnitY - Vector3.UnitZ) * this.zoom;
                    upVectorTarget = Vector3.UnitY;
                    break;
            }

            this.currentCameraView = view;
            // The cast to the message's enum relies on both CameraView enums sharing the same
            // numeric values.
            WaveEditorServices.MessengerService.Send(new SelectViewChangedMessage((SelectViewChangedMessage.CameraView)view));
        }

        /// <summary>
        /// Restarts any running animation and places the camera DefaultZoom units behind the entity
        /// along its current Forward, keeping the view direction. For example, an entity at (2, 0,
        /// 0) with Forward (0, 0, -1) gives (2, 0, 5).
        /// </summary>
        public void ZoomEntity(Vector3 entityPosition)
        {
            this.IsAnimating = true;
            this.lookAtTarget = entityPosition;
            this.positionTarget = this.lookAtTarget - (this.Transform.WorldTransform.Forward * DefaultZoom);
            this.upVectorTarget = Vector3.UnitY;
        }

        /// <summary>
        /// Forward wins over back and left over right when both are held. Each step adds amount
        /// times speed along the chosen world axis of the transform.
        /// </summary>
        private void UpdateCameraPosition(float amount)
        {
            if (moveForward)
            {
                Vector3 currentForward = this.Transform.WorldTransform.Forward;
                this.position.X += amount * this.speed * currentForward.X;
                this.position.Y += amount * this.speed * currentForward.Y;
                this.position.Z += amount * this.speed * currentForward.Z;
            }
            else if (moveBack)
            {
                Vector3 backward = this.Transform.WorldTransform.Backward;
                this.position.X += amount * this.speed * backward.X;
                this.position.Y += amount * this.speed * backward.Y;
                this.position.Z += amount * this.speed * backward.Z;
            }

            if (moveLeft)
            {
                Vector3 left = this.Transform.WorldTransform.Left;
                this.position.X += amount * this.speed * left.X;
                this.position.Y += amount * this.speed * left.Y;
                this.position.Z += amount * this.speed * left.Z;
            }
            else if (moveRight)
            {
                Vector3 right = this.Transform.WorldTransform.Right;
                this.position.X += amount * this.speed * right.X;
                this.position.Y += amount * this.speed * right.Y;
                this.position.Z += amount * this.speed * right.Z;
            }

            this.Camera.Transform.Position = position;
        }

        private void UpdateOrientation(float yaw, float pitch)
        {
            // Yaw goes into the Y component and pitch into X. Only X is clamped to plus or minus
            // MaxPitch, and Y grows without bound.
            Vector3 rotation = this.Transform.Rotation;
            rotation.Y += yaw;
            rotation.X += pitch;

            // Limit pitch between -MaxPitch and MaxPitch
            rotation.X = Math.Max(rotation.X, -MaxPitch);
            rotation.X = Math.Min(rotation.X, MaxPitch);

            this.Transform.Rotation = rotation;
        }
    }
}
