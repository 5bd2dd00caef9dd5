/*
 * Drives the 2D selection box drawn around a target entity in the editor viewport: corner and
 * edge-midpoint dot handles that the user drags to resize the target, plus arrow-key nudging. Each
 * Update reads the mouse and keyboard and unprojects the mouse through the viewport 2D camera. It
 * hit-tests the dots first and the box quad second, then routes the drag either to MoveDot or to
 * virtual hooks that subclasses fill in. The behavior's own Transform2D and the target's
 * Transform2D are kept in step by comparing each with its value from the previous frame. Position
 * and scale changes are reported through the editor messenger, and scale messages are throttled.
 */
using System;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Viewport.EditorHelpers.Entities.Components;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.Toolkit;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    public class Helper2DBehavior : Behavior
    {
        /// <summary>
        /// Shared by all instances. Each constructor call appends the current value to the behavior
        /// name and then increments it, so names come out as Helper2DBehavior0, Helper2DBehavior1,
        /// and so on.
        /// </summary>
        static int instance = 0;

        /// <summary>
        /// Mouse state from the previous Update, compared with the current state to catch the
        /// single frame on which the left button is released. It is refreshed only while both mouse
        /// and keyboard report connected.
        /// </summary>
        protected WaveEngine.Common.Input.MouseState lastMouseState;

        /// <summary>
        /// Input service cached in ResolveDependencies. Update dereferences it every frame, so
        /// ResolveDependencies must have run first.
        /// </summary>
        protected WaveEngine.Framework.Services.Input input;

        /// <summary>
        /// Camera to project object on the mouse.
        /// </summary>
        protected Camera2D camera2D;

        /// <summary>
        /// The Dots.
        /// </summary>
        protected Dot[] dots;

        /// <summary>
        /// Bool for grable dots when mouse is down.
        /// </summary>
        protected bool isDragging;

        /// <summary>
        /// True from the frame a visible dot is grabbed until the left button is released. While it
        /// is set, mouse motion resizes through MoveDot instead of starting a new hit test.
        /// </summary>
        protected bool isDotDragging;

        /// <summary>
        /// Bool to know wich dot was touch last time, to know how transform the new position of dots.
        /// </summary>
        protected Helper2D.DotPosition selectedDotType;

        /// <summary>
        /// The initial left up position.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 initialLeftUpPosition;

        /// <summary>
        /// The initial left down position.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 initialLeftDownPosition;

        /// <summary>
        /// The initial right up position.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 initialRightUpPosition;

        /// <summary>
        /// The initial right down position.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 initialRightDownPosition;

        /// <summary>
        /// The initial position of the manipulator.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 initialManipulatorPosition;

        /// <summary>
        /// Diagonal from the left-up to the right-down corner, captured at grab time. Uniform
        /// corner scaling projects the mouse delta onto this direction, so the grabbed box keeps
        /// its aspect ratio.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 initialLDimension;
        /// <summary>
        /// The other diagonal, from right-up to left-down, used for uniform scaling when the
        /// right-up or left-down corner is grabbed.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 initialRDimension;

        /// <summary>
        /// The owner's own transform, which places the helper box. It is distinct from
        /// targetTransform2D, which belongs to the edited entity.
        /// </summary>
        [RequiredComponent]
        protected WaveEngine.Framework.Graphics.Transform2D transform2D;

        /// <summary>
        /// World-space mouse position from the previous pressed frame. MoveDot resizes from the
        /// difference between this value and the current position, so it must be written at the end
        /// of every pressed frame.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 lastWorldMousePosition;

        /// <summary>
        /// Recomputed from either Shift key on every dot-drag frame. Pressing or releasing Shift
        /// mid-drag therefore switches between free and aspect-locked corner scaling.
        /// </summary>
        protected bool uniform;

        protected WaveEngine.Common.Math.Vector2 scaleFactor; //Scale factor for transform the Transform2D

        /// <summary>
        /// Reusable screen-space buffer, filled from the mouse state and then handed by reference
        /// to Camera2D.Unproject.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2 mousePosition;

        protected WaveEngine.Common.Math.Vector2 centerOffset;

        public float MinimumUnits = 0F;

        /// <summary>
        /// Four-element scratch array that CheckMouseCollision reuses for the corner polygon, so no
        /// array is allocated per test.
        /// </summary>
        protected WaveEngine.Common.Math.Vector2[] points;

        /// <summary>
        /// Throttle for UpdateScaleMessage. During dot drags, currentTime counts down by each
        /// frame's elapsed time; when it drops below zero a message is sent and the countdown is
        /// reset to updateMessageTime.
        /// </summary>
        protected System.TimeSpan updateMessageTime;
        protected System.TimeSpan currentTime;

        /// <summary>
        /// Entity being edited. Assign it through TargetEntity so that the cached transform and the
        /// drag flags are reset along with it.
        /// </summary>
        protected WaveEngine.Framework.Entity targetEntity;

        public WaveEngine.Framework.Entity TargetEntity
        {
            get
            {
                return targetEntity;
            }
            set
            {
                this.targetEntity = value;
                // Any drag in progress is dropped, so motion meant for the previous target is not
                // applied to the new one.
                this.isDragging = false;
                this.isDotDragging = false;

                // A null target only clears the drag flags. targetTransform2D and the transform
                // snapshots keep their previous values.
                if (targetEntity != null)
                {
                    Transform2D transform = this.targetEntity.FindComponent<Transform2D>(true);

                    if (transform != null)
                    {
                        this.targetTransform2D = transform;
                        // Seeding lastHelperTransform with the target's current world transform
                        // makes the next Update compare against the new target as it is now,
                        // rather than against a matrix left over from the previous target.
                        this.lastHelperTransform = this.targetTransform2D.WorldTransform;
                        scaleFactor = this.targetTransform2D.Scale;
                    }

                    // All dots are hidden on a target change. UpdateDotVisibility, which runs at
                    // the end of every Update, shows them again when the owner is visible and the
                    // box is large enough.
                    for (int i = 0; i < this.dots.Length; i++)
                    {
                        dots[i].IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Transform of the edited entity, found with FindComponent(true) in the TargetEntity
        /// setter. Update's synchronisation block runs only while it is non-null.
        /// </summary>
        protected WaveEngine.Framework.Graphics.Transform2D targetTransform2D;

        /// <summary>
        /// Snapshots of the helper's and the target's world matrices, and of the target's origin,
        /// from the previous Update. A difference from the current value is how Update tells which
        /// side changed.
        /// </summary>
        private WaveEngine.Common.Math.Matrix lastMyTransform;
        private WaveEngine.Common.Math.Matrix lastHelperTransform;
        private WaveEngine.Common.Math.Vector2 lastTargetOrigin;


        //Las teclas que esta pulsadas
        bool movingUp;
        /// <summary>
        /// Per-arrow-key latches. A key moves the target once when it goes down, and the latch
        /// blocks repeats until the key is released, so holding a key moves one unit in total
        /// rather than one unit per frame.
        /// </summary>
        bool movingDown;
        bool movingLeft;
        bool movingRight;

        /// <summary>
        /// The dots array is stored by reference, so the caller and this behavior work on the same
        /// Dot instances. Indices 0 to 3 are treated as the left-up, right-up, left-down and
        /// right-down corners, matching the casts to and from Helper2D.DotPosition.
        /// </summary>
        public Helper2DBehavior(ref Dot[] dots)
            : base("Helper2DBehavior" + instance++)
        {
            this.dots = dots;

            this.mousePosition = WaveEngine.Common.Math.Vector2.Zero;
            this.isDragging = false;
            this.isDotDragging = false;
            this.points = new WaveEngine.Common.Math.Vector2[4];

            // Update time message.
            this.updateMessageTime = System.TimeSpan.FromMilliseconds(800);
            // Starting the countdown full means the first scale message goes out only after just
            // over 800 ms of dot dragging.
            this.currentTime = this.updateMessageTime;
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            this.input = WaveServices.Input;

            // The camera is looked up by entity name. If no entity has that name, camera2D stays
            // null.
            WaveEngine.Framework.Entity camera = this.Owner.Scene.EntityManager.Find("viewportCamera2D");
            if (camera != null)
            {
                this.camera2D = camera.FindComponent<Camera2D>();
            }
        }
        protected override void Update(TimeSpan gameTime)
        {
            // All input handling, both arrow keys and mouse drags, is skipped unless both devices
            // report connected. Dot visibility is still refreshed at the end of Update.
            if (this.input.MouseState.IsConnected && this.input.KeyboardState.IsConnected)
            {
                var current = this.input.MouseState;

                // While the helper is hidden, nothing is moved or synchronised, but lastMouseState
                // is still recorded below.
                if (this.Owner.IsVisible)
                {
                    bool move = false;
                    Vector2 moveV = Vector2.Zero;

                    //checkeo solo la primera vez por si se mantienen pulsadas para que no 
                    //mueva continuadamente
                    if (this.input.KeyboardState.Up == WaveEngine.Common.Input.ButtonState.Pressed)
                    {
                        if (!movingUp)
                        {
                            movingUp = true;
                            moveV -= Vector2.UnitY;
                            move = true;
                        }
                    }
                    else
                    {
                        movingUp = false;
                    }

                    if (this.input.KeyboardState.Down == WaveEngine.Common.Input.ButtonState.Pressed)
                    {
                        if (!movingDown)
                        {
                            movingDown = true;
                            moveV += Vector2.UnitY;
                            move = true;
                        }
                    }
                    else
                    {
                        movingDown = false;
                    }

                    if (this.input.KeyboardState.Left == WaveEngine.Common.Input.ButtonState.Pressed)
                    {
                        if (!movingLeft)
                        {
                            movingLeft = true;
                            moveV -= Vector2.UnitX;
                            move = true;
                        }
                    }
                    else
                    {
                        movingLeft = false;
                    }

                    if (this.input.KeyboardState.Right == WaveEngine.Common.Input.ButtonState.Pressed)
                    {
                        if (!movingRight)
                        {
                            movingRight = true;
                            moveV += Vector2.UnitX;
                            move = true;
                        }
                    }
                    else
                    {
                        movingRight = false;
                    }

                    // Opposite keys going down in the same frame cancel out. For example, Up and
                    // Down together give moveV (0, 0), yet move is true, so the target's position
                    // is reassigned unchanged and UpdatePositionMessage is still sent.
                    if (move)
                    {
                        // Nudges are one unit of the target's position per key press and are
                        // applied to the target directly. The helper is brought back in line by
                        // the synchronisation block, which compares the target's world transform
                        // with lastHelperTransform.
                        Vector2 position = this.targetTransform2D.Position;
                        position += moveV;
                        this.targetTransform2D.Position = position;

                        WaveEditorServices.MessengerService.Send(new UpdatePositionMessage());
                    }

                    if (current.LeftButton == WaveEngine.Common.Input.ButtonState.Pressed)
                    {
                        // Screen coordinates are unprojected through the viewport 2D camera, so
                        // dots and the box are hit-tested in world space.
                        this.mousePosition.X = current.X;
                        this.mousePosition.Y = current.Y;

                        Vector2 worldMousePosition = new Vector2();
                        this.camera2D.Unproject(ref this.mousePosition, out worldMousePosition);

                        // A new grab is tried only when no drag is active. The dot loop runs
                        // first, so a dot wins over the box body when both contain the mouse, and
                        // among overlapping dots the first visible one in array order wins.
                        if (!isDotDragging && !isDragging)
                        {
                            for (int i = 0; i < this.dots.Length; ++i)
                            {
                                Dot dot = this.dots[i];

                                if (dot.IsVisible && dot.Contain(worldMousePosition))
                                {
                                    // The loop index is cast straight to the enum, so the array
                                    // order must match the Helper2D.DotPosition values.
                                    this.selectedDotType = (Helper2D.DotPosition)i;
                                    dot.Selected = true;

                                    this.isDotDragging = true;

                                    // All four corners and both diagonals are snapshotted at grab
                                    // time. Uniform scaling then keeps the proportions the box had
                                    // when the drag began, not those of later frames.
                                    this.initialLeftUpPosition = this.dots[0].Position;
                                    this.initialLeftDownPosition = this.dots[2].Position;
                                    this.initialRightUpPosition = this.dots[1].Position;
                                    this.initialRightDownPosition = this.dots[3].Position;

                                    this.initialLDimension = this.initialRightDownPosition - this.initialLeftUpPosition;
                                    this.initialRDimension = this.initialLeftDownPosition - this.initialRightUpPosition;

                                    this.initialManipulatorPosition = this.transform2D.Position;

                                    this.SetCursor();

                                    break;
                                }
                            }

                            // A press inside the corner quad starts a body manipulation only when
                            // no dot was hit. The base hooks are empty, so any effect comes from
                            // overriding StartManipulationTransform, DraggingManipulationTransform
                            // and FinishManipulationTransform.
                            if (!isDotDragging && CheckMouseCollision(ref worldMousePosition))
                            {
                                //si estoy sobre los limites comienzo mi transformacion
                                this.StartManipulationTransform(ref worldMousePosition);
                            }
                        }
                        else if (isDotDragging)
                        {
                            this.uniform = false;

                            if (input.KeyboardState.LeftShift == WaveEngine.Common.Input.ButtonState.Pressed
                                   || input.KeyboardState.RightShift == WaveEngine.Common.Input.ButtonState.Pressed)
                            {
                                this.uniform = true;
                            }

                            // gameTime is passed on so that MoveDot can advance the scale-message
                            // countdown.
                            this.MoveDot(this.selectedDotType, worldMousePosition, gameTime);
                        }
                        else if (this.isDragging)
                        {
                            this.DraggingManipulationTransform(ref worldMousePosition, gameTime);
                        }
                        // Recorded on every pressed frame, including the grab frame, so the first
                        // MoveDot call measures motion from the point where the button went down.
                        this.lastWorldMousePosition = worldMousePosition;
                    }
                    else if (current.LeftButton == WaveEngine.Common.Input.ButtonState.Release &&
                         lastMouseState.LeftButton == WaveEngine.Common.Input.ButtonState.Pressed)
                    {
                        // The release edge is found by comparing with lastMouseState, so this
                        // branch runs once per release. FinishManipulationTransform is called
                        // whether or not the press had grabbed anything, and the dot cleared is
                        // the one named by the last stored selectedDotType.
                        this.FinishManipulationTransform();

                        this.dots[(int)this.selectedDotType].Selected = false;
                        this.isDragging = false;
                        this.isDotDragging = false;
                    }//end if pressed mouse

                    // Two-way sync. If the helper's world transform changed, its position and
                    // orientation are copied to the target. Only when the helper is unchanged is a
                    // change on the target side pulled back through UpdateManipulator, so when
                    // both change in the same frame the helper wins.
                    if (targetTransform2D != null)
                    {
                        //si ha cambiado mi transform2D hay que actualizar la transform3D del target
                        if (this.transform2D.WorldTransform != lastMyTransform)
                        {
                            this.targetTransform2D.Position = this.transform2D.Position;
                            this.targetTransform2D.Orientation = this.transform2D.Orientation;
                        }
                        //si en cambio la transform3d del target ha cambiado, actualizo.
                        else if (this.targetTransform2D.WorldTransform != lastHelperTransform)
                        {
                            this.UpdateManipulator();
                        }

                        // Both snapshots are taken after the copy, so the change just applied is
                        // not seen again as a new change on the next frame.
                        this.lastMyTransform = this.transform2D.WorldTransform;
                        this.lastHelperTransform = this.targetTransform2D.WorldTransform;

                        //updates if origin change
                        if (this.targetTransform2D.Origin != lastTargetOrigin)
                        {
                            UpdateManipulator();
                            this.lastTargetOrigin = this.targetTransform2D.Origin;
                        }
                    }

                }

                this.lastMouseState = current;
            }

            // Runs even when the input devices are disconnected.
            this.UpdateDotVisibility();
        }

        private void UpdateDotVisibility()
        {
            // Visibility is frozen while a body drag is active. Otherwise every dot gets the same
            // flag, so the handles are either all shown or all hidden.
            if (this.Owner.IsVisible && !this.isDragging)
            {
                Dot topLeft = dots[(int)Helper2D.DotPosition.LeftUpCorner];
                Dot leftMiddle = dots[(int)Helper2D.DotPosition.LeftMiddle];
                Dot upMiddle = dots[(int)Helper2D.DotPosition.UpMiddle];

                // targetEntity is dereferenced here, so a target has to be assigned before Update
                // runs.
                FacadeEntityData state = this.targetEntity.FindComponent<FacadeEntityData>(true);
                bool areaVisible = true;

                // Dots are hidden for entities that carry FacadeEntityData. They are also hidden
                // when the box is so small that the left-up dot's area contains the left-middle or
                // up-middle dot, at which point those handles overlap.
                if (state != null || topLeft.Contain(leftMiddle.Position) || topLeft.Contain(upMiddle.Position))
                {
                    areaVisible = false;
                }

                foreach (var dot in dots)
                {
                    dot.IsVisible = areaVisible;
                }
            }
        }

        #region Manipulator dotType control

        /// <summary>
        /// Reinits the manipulator.
        /// </summary>
        public void UpdateManipulator()
        {
            // Rebuilds the helper from the target. It copies position and orientation, resets the
            // helper's own scale to 1 and puts the target's scale into the dot offsets instead.
            // The size comes from the first match among sprite texture, sprite atlas source
            // rectangle, text rectangle and editor rectangle collider, and defaults to 1 by 1.
            Transform2D transform = this.TargetEntity.FindComponent<Transform2D>();

            if (transform != null)
            {
                this.transform2D.Position = transform.Position;
                this.transform2D.Orientation = transform.Orientation;
                this.transform2D.Scale = WaveEngine.Common.Math.Vector2.One;

                float width = 1, height = 1;
                Vector2 origin = targetTransform2D.Origin;

                Sprite sprite = this.TargetEntity.FindComponent<Sprite>(true);
                if (sprite != null && sprite.Texture != null)
                {
                    // Sprite and atlas sizes are multiplied by the target's scale; for example, a
                    // 64 by 32 texture at scale (2, 1) gives a 128 by 32 box.
                    width = sprite.Texture.Width * transform.XScale;
                    height = sprite.Texture.Height * transform.YScale;
                }
                else
                {
                    SpriteAtlas atlas = this.targetEntity.FindComponent<SpriteAtlas>(true);
                    if (atlas != null)
                    {
                        width = atlas.SourceRectangle.Width * transform.XScale;
                        height = atlas.SourceRectangle.Height * transform.YScale;
                    }
                    else
                    {
                        TextComponent textComponent = this.TargetEntity.FindComponent<TextComponent>(true);
                        if (textComponent != null)
                        {
                            // Text uses the transform rectangle and the text component's own
                            // origin instead of the transform origin. Collider sizes are used as
                            // they are, without multiplying by scale.
                            width = transform.Rectangle.Width;
                            height = transform.Rectangle.Height;
                            origin = textComponent.Origin;
                        }
                        else
                        {
                            // Checks if the target is a collider with size.
                            EditorRectangleCollider2D editorRectangleCollider2D = this.TargetEntity.FindComponent<EditorRectangleCollider2D>(true);
                            if (editorRectangleCollider2D != null)
                            {
                                width = editorRectangleCollider2D.Size.X;
                                height = editorRectangleCollider2D.Size.Y;
                            }
                        }
                    }
                }

                // Corners are placed relative to the origin. With width 100, height 50 and origin
                // (0.5, 0.5), they come out at (-50, -25), (50, -25), (-50, 25) and (50, 25). With
                // origin (0, 0) they come out at (0, 0), (100, 0), (0, 50) and (100, 50).
                float topleft_x = -width * origin.X;
                float topleft_y = -height * origin.Y;
                float rightdown_x = width * (1 - origin.X);
                float rightdown_y = height * (1 - origin.Y);

                this.dots[0].LocalPosition = new WaveEngine.Common.Math.Vector2(topleft_x, topleft_y);
                this.dots[1].LocalPosition = new WaveEngine.Common.Math.Vector2(rightdown_x, topleft_y);
                this.dots[2].LocalPosition = new WaveEngine.Common.Math.Vector2(topleft_x, rightdown_y);
                this.dots[3].LocalPosition = new WaveEngine.Common.Math.Vector2(rightdown_x, rightdown_y);
                // Middle dots are derived from the corners' world positions, so they are updated
                // only after all four corners are set.
                this.UpdateMiddleDots();
            }
        }

        /// <summary>
        /// Sets the cursor.
        /// </summary>
        private void SetCursor()
        {
            // Tells the editor which resize cursor to show for the grabbed handle. A value not
            // listed here sends nothing.
            switch (this.selectedDotType)
            {
                case Helper2D.DotPosition.LeftUpCorner:
                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.ScaleLUC));
                    break;
                case Helper2D.DotPosition.RightUpCorner:
                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.ScaleRUC));
                    break;
                case Helper2D.DotPosition.LeftDownCorner:
                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.ScaleLDC));
                    break;
                case Helper2D.DotPosition.RightDownCorner:
                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.ScaleRDC));
                    break;
                case Helper2D.DotPosition.UpMiddle:
                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.ScaleU));
                    break;
                case Helper2D.DotPosition.RightMiddle:
                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.ScaleR));
                    break;
                case Helper2D.DotPosition.DownMiddle:
                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.ScaleD));
                    break;
                case Helper2D.DotPosition.LeftMiddle:
                    WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.ScaleL));
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Begins manipulate transform.
        /// </summary>
        /// <param name="worldMousePosition">The world mouse position.</param>
        protected virtual void StartManipulationTransform(ref WaveEngine.Common.Math.Vector2 worldMousePosition) { }

        /// <summary>
        /// Drags manipulate transform.
        /// </summary>
        /// <param name="worldMousePosition">The world mouse position.</param>
        /// <param name="gameTime">The time since the last update.</param>
        protected virtual void DraggingManipulationTransform(ref WaveEngine.Common.Math.Vector2 worldMousePosition, System.TimeSpan gameTime) { }

        /// <summary>
        /// Finishes manipulate transform.
        /// </summary>
        protected virtual void FinishManipulationTransform() { }

        /// <summary>
        /// Moves the dot.
        /// </summary>
        /// <param name="dotType">Dot Position which we want to move.</param>
        /// <param name="worldMousePosition">The world mouse position.</param>
        /// <param name="gameTime">Current Time.</param>
        private void MoveDot(Helper2D.DotPosition dotType, WaveEngine.Common.Math.Vector2 worldMousePosition, System.TimeSpan gameTime)
        {
            // Half of the frame's world-space mouse motion is used because the opposite side moves
            // by the same amount in the other direction, so the box size changes by the full mouse
            // motion. For example, a drag of (10, 4) gives pointDistance (5, 2).
            WaveEngine.Common.Math.Vector2 pointDistance = (worldMousePosition - this.lastWorldMousePosition) / 2;

            //para escalado uniforme
            if (this.uniform)
            {
                // Uniform scaling affects only the corner handles; middle handles ignore Shift.
                if (dotType == Helper2D.DotPosition.LeftUpCorner
                || dotType == Helper2D.DotPosition.RightUpCorner
                || dotType == Helper2D.DotPosition.LeftDownCorner
                || dotType == Helper2D.DotPosition.RightDownCorner)
                {
                    WaveEngine.Common.Math.Vector2 diagonalAxis = WaveEngine.Common.Math.Vector2.Zero;

                    //Calculo el eje de movimiento del escalado
                    if (dotType == Helper2D.DotPosition.LeftUpCorner
                        || dotType == Helper2D.DotPosition.RightDownCorner)
                    {
                        diagonalAxis = this.initialLDimension;
                    }
                    else if (dotType == Helper2D.DotPosition.LeftDownCorner
                             || dotType == Helper2D.DotPosition.RightUpCorner)
                    {
                        diagonalAxis = this.initialRDimension;
                    }

                    diagonalAxis.Normalize();

                    float f;
                    // The half-delta is projected onto the normalised diagonal. A diagonal of
                    // (100, 50) normalises to about (0.894, 0.447), and a half-delta of (5, 2)
                    // then becomes about (4.8, 2.4), which keeps the 2:1 ratio.
                    WaveEngine.Common.Math.Vector2.Dot(ref diagonalAxis, ref pointDistance, out f);
                    WaveEngine.Common.Math.Vector2.Multiply(ref diagonalAxis, f, out pointDistance);
                }
            }

            // The half-delta is split into components along the helper's rotated X and Y axes, so
            // resizing follows the box's own edges when it is rotated. tmpx and tmpy are those
            // projected vectors.
            WaveEngine.Common.Math.Matrix rot = Matrix.CreateRotationZ(this.transform2D.Rotation);
            WaveEngine.Common.Math.Vector2 xAxis = WaveEngine.Common.Math.Vector2.UnitX;
            WaveEngine.Common.Math.Vector2 yAxis = WaveEngine.Common.Math.Vector2.UnitY;

            WaveEngine.Common.Math.Vector2 tmpx;
            WaveEngine.Common.Math.Vector2.Transform(ref xAxis, ref rot, out tmpx);

            //x = vector con eje de componente x en el pointDistance
            float auxx;
            WaveEngine.Common.Math.Vector2.Dot(ref tmpx, ref pointDistance, out auxx);
            WaveEngine.Common.Math.Vector2.Multiply(ref tmpx, auxx, out tmpx);

            WaveEngine.Common.Math.Vector2 tmpy;
            WaveEngine.Common.Math.Vector2.Transform(ref yAxis, ref rot, out tmpy);

            //y = vector con eje de componente y en el pointDistance
            float auxy;
            WaveEngine.Common.Math.Vector2.Dot(ref tmpy, ref pointDistance, out auxy);
            WaveEngine.Common.Math.Vector2.Multiply(ref tmpy, auxy, out tmpy);

            // These are the offsets for the other three corners: X flips the along-X part, Y flips
            // the along-Y part and XY flips both. Unrotated, with pointDistance (5, 2), this gives
            // tmpx (5, 0), tmpy (0, 2), X (-5, 2), Y (5, -2) and XY (-5, -2).
            WaveEngine.Common.Math.Vector2 X = -tmpx + tmpy;
            WaveEngine.Common.Math.Vector2 Y = tmpx - tmpy;
            WaveEngine.Common.Math.Vector2 XY = -tmpx - tmpy;

            WaveEngine.Common.Math.Vector2 orig = this.targetTransform2D.Origin;

            // The box size in local coordinates is taken before any dot moves, so it can be
            // compared with the size afterwards to derive the new scale.
            WaveEngine.Common.Math.Vector2 leftUpLocalPosition = dots[(int)Helper2D.DotPosition.LeftUpCorner].LocalPosition;
            WaveEngine.Common.Math.Vector2 oldObjLocalDimension = dots[(int)Helper2D.DotPosition.RightDownCorner].LocalPosition - leftUpLocalPosition;

            switch (dotType)
            {
                // For a corner, the grabbed corner follows the half-delta and the other corners
                // mirror it about the centre. For example, grabbing left-up with (5, 2) narrows
                // the box by 10 and shortens it by 4.
                case Helper2D.DotPosition.LeftUpCorner:
                    //parte de arriba
                    AddDeltaXY((int)dotType, pointDistance.X, pointDistance.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftDownCorner, Y.X, Y.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightUpCorner, X.X, X.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightDownCorner, XY.X, XY.Y);

                    // In this and every other case, the helper position is shifted by the same
                    // amount only when the target origin equals Vector2.Center. Any other origin
                    // leaves the helper position in place.
                    if (orig == Vector2.Center)
                    {
                        WaveEngine.Common.Math.Vector2 tmp = transform2D.Position;
                        tmp += pointDistance;
                        transform2D.Position = tmp;
                    }
                    // Middle dots are recomputed from the new corners after each corner drag.
                    this.UpdateMiddleDots();

                    break;

                case Helper2D.DotPosition.RightUpCorner:
                    //parte de arriba
                    AddDeltaXY((int)dotType, pointDistance.X, pointDistance.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightDownCorner, Y.X, Y.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftUpCorner, X.X, X.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftDownCorner, XY.X, XY.Y);

                    if (orig == Vector2.Center)
                    {
                        WaveEngine.Common.Math.Vector2 tmp = transform2D.Position;
                        tmp += pointDistance;
                        transform2D.Position = tmp;
                    }
                    this.UpdateMiddleDots();

                    break;

                case Helper2D.DotPosition.LeftDownCorner:
                    AddDeltaXY((int)dotType, pointDistance.X, pointDistance.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftUpCorner, Y.X, Y.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightDownCorner, X.X, X.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightUpCorner, XY.X, XY.Y);

                    if (orig == Vector2.Center)
                    {
                        WaveEngine.Common.Math.Vector2 tmp = transform2D.Position;
                        tmp += pointDistance;
                        transform2D.Position = tmp;
                    }
                    this.UpdateMiddleDots();

                    break;

                case Helper2D.DotPosition.RightDownCorner:
                    AddDeltaXY((int)dotType, pointDistance.X, pointDistance.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightUpCorner, Y.X, Y.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftDownCorner, X.X, X.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftUpCorner, XY.X, XY.Y);

                    if (orig == Vector2.Center)
                    {
                        WaveEngine.Common.Math.Vector2 tmp = transform2D.Position;
                        tmp += pointDistance;
                        transform2D.Position = tmp;
                    }
                    this.UpdateMiddleDots();
                    break;

                // For a middle handle, only the along-Y part of the half-delta is used, so
                // sideways mouse motion is ignored. The grabbed edge and its two corners move by
                // tmpy and the opposite edge moves by its negative; for example, tmpy (0, 2)
                // shortens an unrotated box by 4. The side midpoints are not recomputed here.
                case Helper2D.DotPosition.UpMiddle:
                    //parte de arriba, retrasamos todo.
                    AddDeltaXY((int)dotType, tmpy.X, tmpy.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftUpCorner, tmpy.X, tmpy.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightUpCorner, tmpy.X, tmpy.Y);

                    //todo lo demas lo adelantamos
                    AddDeltaXY((int)Helper2D.DotPosition.DownMiddle, -tmpy.X, -tmpy.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftDownCorner, -tmpy.X, -tmpy.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightDownCorner, -tmpy.X, -tmpy.Y);

                    if (orig == Vector2.Center)
                    {
                        WaveEngine.Common.Math.Vector2 tmp = transform2D.Position;
                        tmp += tmpy;
                        transform2D.Position = tmp;
                    }
                    break;

                // The same scheme applies along the rotated X axis, using tmpx and the left and
                // right edges.
                case Helper2D.DotPosition.RightMiddle:
                    AddDeltaXY((int)dotType, tmpx.X, tmpx.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightUpCorner, tmpx.X, tmpx.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightDownCorner, tmpx.X, tmpx.Y);

                    //todo lo demas lo adelantamos
                    AddDeltaXY((int)Helper2D.DotPosition.LeftMiddle, -tmpx.X, -tmpx.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftUpCorner, -tmpx.X, -tmpx.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftDownCorner, -tmpx.X, -tmpx.Y);

                    if (orig == Vector2.Center)
                    {
                        WaveEngine.Common.Math.Vector2 tmp = transform2D.Position;
                        tmp += tmpx;
                        transform2D.Position = tmp;
                    }
                    break;

                case Helper2D.DotPosition.DownMiddle:
                    AddDeltaXY((int)dotType, tmpy.X, tmpy.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftDownCorner, tmpy.X, tmpy.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightDownCorner, tmpy.X, tmpy.Y);

                    //todo lo demas lo adelantamos
                    AddDeltaXY((int)Helper2D.DotPosition.UpMiddle, -tmpy.X, -tmpy.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftUpCorner, -tmpy.X, -tmpy.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightUpCorner, -tmpy.X, -tmpy.Y);

                    if (orig == Vector2.Center)
                    {
                        WaveEngine.Common.Math.Vector2 tmp = transform2D.Position;
                        tmp += tmpy;
                        transform2D.Position = tmp;
                    }
                    break;

                case Helper2D.DotPosition.LeftMiddle:
                    AddDeltaXY((int)dotType, tmpx.X, tmpx.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftUpCorner, tmpx.X, tmpx.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.LeftDownCorner, tmpx.X, tmpx.Y);

                    //todo lo demas lo adelantamos
                    AddDeltaXY((int)Helper2D.DotPosition.RightMiddle, -tmpx.X, -tmpx.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightUpCorner, -tmpx.X, -tmpx.Y);
                    AddDeltaXY((int)Helper2D.DotPosition.RightDownCorner, -tmpx.X, -tmpx.Y);

                    if (orig == Vector2.Center)
                    {
                        WaveEngine.Common.Math.Vector2 tmp = transform2D.Position;
                        tmp += tmpx;
                        transform2D.Position = tmp;
                    }
                    break;

                default:
                    break;
            }

            WaveEngine.Common.Math.Vector2 newLeftUpLocalPosition = dots[(int)Helper2D.DotPosition.LeftUpCorner].LocalPosition;
            WaveEngine.Common.Math.Vector2 newObjLocalDimension = dots[(int)Helper2D.DotPosition.RightDownCorner].LocalPosition - newLeftUpLocalPosition;

            if (this.targetTransform2D != null)
            {
                WaveEngine.Common.Math.Vector2 scale = this.targetTransform2D.Scale;
                // The new scale is the old scale times the ratio of new to old local size. For
                // example, a size of (100, 50) becoming (90, 46) at scale (1, 1) gives a scale of
                // (0.9, 0.92).
                scale = (newObjLocalDimension * this.targetTransform2D.Scale) / oldObjLocalDimension;
                this.targetTransform2D.Scale = scale;

                // Only dot drags advance this countdown. At 16 ms frames the first message goes
                // out on the 51st frame, because after 50 frames the countdown is exactly zero and
                // the test is strictly less than zero.
                this.currentTime -= gameTime;
                if (this.currentTime < TimeSpan.Zero)
                {
                    WaveEditorServices.MessengerService.Send<UpdateScaleMessage>(this, new UpdateScaleMessage());
                    this.currentTime = this.updateMessageTime;
                }
            }
        }
        /// <summary>
        /// Update middle dots.
        /// </summary>
        private void UpdateMiddleDots()
        {
            // Midpoints use world Position, not LocalPosition. For example, left-up at (0, 0) and
            // right-up at (10, 0) put the up-middle dot at (5, 0).
            Vector2 topleft, bottomleft, topright, bottomright;

            topleft = dots[(int)Helper2D.DotPosition.LeftUpCorner].Position;
            bottomleft = dots[(int)Helper2D.DotPosition.LeftDownCorner].Position;
            topright = dots[(int)Helper2D.DotPosition.RightUpCorner].Position;
            bottomright = dots[(int)Helper2D.DotPosition.RightDownCorner].Position;

            var boxCenter = topleft + (topright - topleft) / 2;
            this.ModifyCoordinatesXY((int)Helper2D.DotPosition.UpMiddle, boxCenter.X, boxCenter.Y);

            var boxDownCenter = bottomleft + (bottomright - bottomleft) / 2;
            this.ModifyCoordinatesXY((int)Helper2D.DotPosition.DownMiddle, boxDownCenter.X, boxDownCenter.Y);

            var boxAltura = topleft + (bottomleft - topleft) / 2;
            this.ModifyCoordinatesXY((int)Helper2D.DotPosition.LeftMiddle, boxAltura.X, boxAltura.Y);

            var boxUp = topright + (bottomright - topright) / 2;
            this.ModifyCoordinatesXY((int)Helper2D.DotPosition.RightMiddle, boxUp.X, boxUp.Y);
        }

        /// <summary>
        /// Collision of the mouse with the axis of the manipulant.
        /// </summary>
        /// <param name="point">Mouse point.</param>
        /// <returns>True if there is a collision.</returns>
        public bool CheckMouseCollision(ref WaveEngine.Common.Math.Vector2 point)
        {
            // Point-in-quad test. For each edge of left-up, right-up, right-down, left-down in
            // turn, the 2D cross product of the edge with the vector to the point must not be
            // negative, so points on an edge count as inside. With corners (0, 0), (10, 0), (10,
            // 10), (0, 10), the point (5, 5) gives 50 on every edge, while (15, 5) gives -50 on
            // the right edge and is rejected. The test depends on the corners keeping this
            // winding.
            bool result = true;

            points[0] = dots[(int)Helper2D.DotPosition.LeftUpCorner].Position;
            points[1] = dots[(int)Helper2D.DotPosition.RightUpCorner].Position;
            points[2] = dots[(int)Helper2D.DotPosition.RightDownCorner].Position;
            points[3] = dots[(int)Helper2D.DotPosition.LeftDownCorner].Position;

            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) % 4;

                var left1 = (points[j].X - points[i].X) * (point.Y - points[i].Y);
                var left2 = (point.X - points[i].X) * (points[j].Y - points[i].Y);

                float leftOperation = left1 - left2;

                if (leftOperation < 0)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Modifies the coordinates X.
        /// </summary>
        /// <param name="dotIndex">Dot index.</param>
        /// <param name="newX">New X.</param>
        private void ModifyCoordinateX(int dotIndex, float newX)
        {
            // Dot positions are value-type Vector2s, so each of these helpers reads the position
            // into a local, changes it and assigns it back.
            Dot dot = dots[dotIndex];
            WaveEngine.Common.Math.Vector2 tmp = dot.Position;
            tmp.X = newX;
            dot.Position = tmp;
        }

        /// <summary>
        /// Adds the delta X.
        /// </summary>
        /// <param name="dotIndex">Dot index.</param>
        /// <param name="delta">Delta.</param>
        private void AddDeltaX(int dotIndex, float delta)
        {
            Dot dot = dots[dotIndex];
            WaveEngine.Common.Math.Vector2 tmp = dot.Position;
            tmp.X += delta;
            dot.Position = tmp;
        }

        /// <summary>
        /// Adds the delta Y.
        /// </summary>
        /// <param name="dotIndex">Dot index.</param>
        /// <param name="delta">Delta.</param>
        private void AddDeltaY(int dotIndex, float delta)
        {
            // Works on LocalPosition rather than the world Position the other helpers use.
            Dot dot = dots[dotIndex];
            WaveEngine.Common.Math.Vector2 tmp = dot.LocalPosition;
            tmp.Y += delta;
            dot.LocalPosition = tmp;
        }

        /// <summary>
        /// Modifies the coordinates Y.
        /// </summary>
        /// <param name="dotIndex">Dot index.</param>
        /// <param name="newY">New Y.</param>
        private void ModifyCoordinateY(int dotIndex, float newY)
        {
            Dot dot = dots[dotIndex];
            WaveEngine.Common.Math.Vector2 tmp = dot.Position;
            tmp.Y = newY;
            dot.Position = tmp;
        }

        /// <summary>
        /// Modifies the coordinates XY.
        /// </summary>
        /// <param name="dotIndex">Dot index.</param>
        /// <param name="newX">New X.</param>
        /// <param name="newY">New Y.</param>
        private void ModifyCoordinatesXY(int dotIndex, float newX, float newY)
        {
            Dot dot = dots[dotIndex];
            WaveEngine.Common.Math.Vector2 tmp = dot.Position;
            tmp.X = newX;
            tmp.Y = newY;
            dot.Position = tmp;
        }

        /// <summary>
        /// Adds the delta XY.
        /// </summary>
        /// <param name="dotIndex">Dot index.</param>
        /// <param name="newX">New X.</param>
        /// <param name="newY">New Y.</param>
        private void AddDeltaXY(int dotIndex, float newX, float newY)
        {
            // The two parameters are offsets added to the current world position, not new
            // coordinates.
            Dot dot = dots[dotIndex];
            WaveEngine.Common.Math.Vector2 tmp = dot.Position;
            tmp.X += newX;
            tmp.Y += newY;
            dot.Position = tmp;
        }
    }
}
