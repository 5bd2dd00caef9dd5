/*
 * Moves the selected 3D entities with a translation gizmo, either one small step per arrow-key
 * press or by dragging along one or more axes with the left mouse button. Each frame Update reads
 * the keyboard first and then follows the mouse through three states: held (drag), just released
 * (commit) and idle (re-place the gizmo over the targets). A drag copies the target transforms
 * when the button goes down and turns them into one undo command on release, while each keyboard
 * step pushes its own command. beforeMouseState and beforeMousePosition carry the previous frame's
 * input, so presses and releases are seen as edges.
 */
using WaveEditor.Core;
using WaveEditor.Core.ViewModels;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Commands;
using WaveEditor.Viewport.EditorHelpers.Utils;

using System;
using System.Collections.Generic;

using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Input;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    public class MoveHelper3DBehavior : Helper3DBehavior
    {
        /// <summary>
        /// Stored at the end of every Update, even while the owner is hidden, so press and release
        /// edges are always compared with the previous frame.
        /// </summary>
        private MouseState beforeMouseState;
        /// <summary>
        /// Screen point the current drag is measured from; it advances only on frames that actually
        /// move the gizmo.
        /// </summary>
        private Vector2 beforeMousePosition;
        private Vector3 initialPosition;
        private Vector3 finalPosition;

        /// <summary>
        /// One flag per arrow key, so a held key moves once per press rather than on every frame.
        /// </summary>
        private bool movingUp;
        private bool movingDown;
        private bool movingLeft;
        private bool movingRight;

        private Vector3 keyboardHorizontalAxis;
        private Vector3 keyboardVertizalAxis;
        /// <summary>
        /// Cache flag for the keyboard axes; it is cleared after each keyboard pass, so the axes
        /// are worked out at most once per frame, on a frame when a key goes down.
        /// </summary>
        private bool keyboardAxisCalculated;

        public MoveHelper3DBehavior()
        {
            this.beforeMousePosition = Vector2.Zero;
            // Until a gizmo part is picked, X and Y are free and Z is locked, since an axis moves
            // only when its component is greater than zero.
            this.currentFreeAxis = new Vector3(1, 1, 0);
        }

        protected override void Update(TimeSpan gameTime)
        {
            base.Update(gameTime);

            if (this.Owner.IsVisible)
            {
                this.UpdateScale();

                bool keyboardMoved = false;
                Vector3 displacement = Vector3.Zero;

                // Up and Down step 0.01 along the vertical keyboard axis, Left and Right along the
                // horizontal one; keys that go down on the same frame add their steps together.
                if (this.input.KeyboardState.Up == ButtonState.Pressed)
                {
                    if (!this.movingUp)
                    {
                        this.movingUp = true;
                        this.UpdateKeyboardAxix();
                        displacement += this.keyboardVertizalAxis * 0.01f;
                        keyboardMoved = true;
                    }
                }
                else
                {
                    this.movingUp = false;
                }

                if (this.input.KeyboardState.Down == ButtonState.Pressed)
                {
                    if (!this.movingDown)
                    {
                        this.movingDown = true;
                        this.UpdateKeyboardAxix();
                        displacement += this.keyboardVertizalAxis * -0.01f;
                        keyboardMoved = true;
                    }
                }
                else
                {
                    this.movingDown = false;
                }

                if (this.input.KeyboardState.Left == ButtonState.Pressed)
                {
                    if (!this.movingLeft)
                    {
                        this.movingLeft = true;
                        this.UpdateKeyboardAxix();
                        displacement += this.keyboardHorizontalAxis * -0.01f;
                        keyboardMoved = true;
                    }
                }
                else
                {
                    this.movingLeft = false;
                }

                if (this.input.KeyboardState.Right == ButtonState.Pressed)
                {
                    if (!this.movingRight)
                    {
                        this.movingRight = true;
                        this.UpdateKeyboardAxix();
                        displacement += this.keyboardHorizontalAxis * 0.01f;
                        keyboardMoved = true;
                    }
                }
                else
                {
                    this.movingRight = false;
                }

                // Updated cached keyboard Axis
                this.keyboardAxisCalculated = false;

                if (keyboardMoved)
                {
                    // Update scene entity
                    List<MoveEntity3DCommand.MoveInfo> moveInfos = new List<MoveEntity3DCommand.MoveInfo>(this.TargetEntitiesTransform.Count);
                    // Every target moves by the same world displacement; the gizmo is not moved
                    // here but is placed back over the targets by the idle branch of the mouse
                    // handling.
                    foreach (Transform3D transform in this.TargetEntitiesTransform)
                    {
                        // The step is along world axes, as the mouse drag moves; undo stores the
                        // local positions before and after, as the drag's release does.
                        var initialPos = transform.LocalPosition;
                        transform.Position += displacement;
                        var finalPos = transform.LocalPosition;

                        MoveEntity3DCommand.MoveInfo tInfo = new MoveEntity3DCommand.MoveInfo()
                        {
                            EntityPath = transform.Owner.EntityPath,
                            InitialPosition = initialPos,
                            FinalPosition = finalPos
                        };
                        moveInfos.Add(tInfo);
                    }

                    // Send Message
                    WaveEditorServices.MessengerService.Send(new UpdatePositionMessage());

                    // Create undo-redo command and push
                    WaveEditorServices.UndoRedoService.Push(new MoveEntity3DCommand(moveInfos));
                }

                // Mouse
                if (this.input.MouseState.LeftButton == ButtonState.Pressed)
                {
                    // On the press edge, the gizmo part under the cursor decides which axes are
                    // free, and the gizmo position plus a copy of every target transform are kept
                    // for the undo command built on release.
                    if (this.beforeMouseState.LeftButton == ButtonState.Released)
                    {
                        Entity overHelperEntity = this.CheckOver();
                        this.UpdateFreeAxis(overHelperEntity);

                        this.initialPosition = this.helperTransform3d.Position;
                        this.initialEntitiesTransform = Helpers.CopyTransformList(ref this.TargetEntitiesTransform);
                        this.currentTime = this.updateMessageTime;
                    }

                    // The vector runs from the current cursor back to the previous one, and
                    // MoveDirection also measures the screen axis from its tip back to its origin,
                    // so the two reversals cancel and dragging toward the axis tip gives a
                    // positive value.
                    Vector2 mouseDisplacement = this.beforeMousePosition - this.mousePosition;

                    var heplerPosition = this.helperTransform3d.Position;

                    float dotResult = 0;
                    Vector3 totalDisplacement = Vector3.Zero;
                    // Each free axis adds its own share, so with two free axes the drag is split
                    // into components along both. In local mode the axes follow the gizmo's
                    // orientation instead of the world axes.
                    if (this.currentFreeAxis.X > 0)
                    {
                        var projectedAxis = !IsLocal ? Vector3.UnitX : Vector3.Transform(Vector3.UnitX, this.helperTransform3d.Orientation);
                        dotResult = this.MoveDirection(heplerPosition, mouseDisplacement, projectedAxis);
                        totalDisplacement += projectedAxis * dotResult;
                    }

                    if (this.currentFreeAxis.Y > 0)
                    {
                        var projectedAxis = !IsLocal ? Vector3.UnitY : Vector3.Transform(Vector3.UnitY, this.helperTransform3d.Orientation);
                        dotResult = this.MoveDirection(heplerPosition, mouseDisplacement, projectedAxis);
                        totalDisplacement += projectedAxis * dotResult;
                    }

                    if (this.currentFreeAxis.Z > 0)
                    {
                        var projectedAxis = !IsLocal ? Vector3.UnitZ : Vector3.Transform(Vector3.UnitZ, this.helperTransform3d.Orientation);
                        dotResult = this.MoveDirection(heplerPosition, mouseDisplacement, projectedAxis);
                        totalDisplacement += projectedAxis * dotResult;
                    }

                    // Update scene entity
                    this.currentTime -= gameTime;

                    // Movement applies when any enabled axis produced a displacement.
                    if (totalDisplacement != Vector3.Zero)
                    {
                        // The gizmo and every target move by the same world vector, so their
                        // layout relative to each other is kept.
                        this.helperTransform3d.Position += totalDisplacement;

                        foreach (var transform3d in this.TargetEntitiesTransform)
                        {
                            transform3d.Position += totalDisplacement;
                        }

                        if (this.currentTime < TimeSpan.Zero)
                        {
                            WaveEditorServices.MessengerService.Send(new UpdatePositionMessage());
                            this.currentTime = this.updateMessageTime;
                        }

                        // Advancing the start point only after a real move lets small drags that
                        // snap to zero add up over frames until they cross a snap step.
                        this.beforeMousePosition = this.mousePosition;

                        // Clearing the flag marks this press as a drag, which lets the release
                        // record an undo command.
                        SelectionClickFlag = false;
                    }
                }
                else
                {
                    // Check if finish drag
                    if (this.beforeMouseState.LeftButton == ButtonState.Pressed)
                    {
                        // On the release edge an undo command is pushed only if a copy exists, the
                        // target count is unchanged, the gizmo actually moved and the press was
                        // not a selection click. Copied and current transforms are paired by
                        // index, so both lists must keep the same order.
                        this.finalPosition = this.helperTransform3d.Position;

                        if (this.initialEntitiesTransform != null &&
                            this.initialEntitiesTransform.Count == this.TargetEntitiesTransform.Count &&
                            this.initialPosition != this.finalPosition &&
                            !SelectionClickFlag)
                        {
                            // Create list of info
                            List<MoveEntity3DCommand.MoveInfo> moveInfos = new List<MoveEntity3DCommand.MoveInfo>(this.TargetEntitiesTransform.Count);
                            for (int i = 0; i < this.TargetEntitiesTransform.Count; i++)
                            {
                                var initialTransform = this.initialEntitiesTransform[i];
                                var finalTransform = this.TargetEntitiesTransform[i];

                                MoveEntity3DCommand.MoveInfo tInfo = new MoveEntity3DCommand.MoveInfo()
                                {
                                    EntityPath = finalTransform.Owner.EntityPath,
                                    InitialPosition = initialTransform.LocalPosition,
                                    FinalPosition = finalTransform.LocalPosition
                                };
                                moveInfos.Add(tInfo);
                            }

                            // Create undo-redo command and push
                            WaveEditorServices.UndoRedoService.Push(new MoveEntity3DCommand(moveInfos));
                        }

                        // Update SceneExplorer
                        WaveEditorServices.MessengerService.Send(new UpdatePositionMessage());

                        SelectionClickFlag = false;
                    }
                    else if (this.TargetEntitiesTransform.Count > 0)
                    {
                        // While idle, the gizmo goes to the last target's world position in pivot
                        // mode, or to the centroid of all targets otherwise. It takes the last
                        // target's orientation in local mode and the view orientation otherwise.
                        Transform3D target = this.TargetEntitiesTransform[this.TargetEntitiesTransform.Count - 1];

                        if (IsPivot)
                        {
                            // Locate helper over the target
                            this.helperTransform3d.LocalPosition = target.Position;
                        }
                        else
                        {
                            Vector3 position = Helpers.Centroid(this.TargetEntitiesTransform);
                            this.helperTransform3d.LocalPosition = position;
                        }

                        this.helperTransform3d.LocalOrientation = IsLocal ? target.Orientation : ViewOrientation;
                    }

                    this.CheckOver();
                    // Tracking the cursor while idle means the next drag is measured from the
                    // cursor position on the frame before the press.
                    this.beforeMousePosition = this.mousePosition;
                }
            }

            // Update input values
            this.beforeMouseState = this.input.MouseState;
        }

        /// <summary>
        /// Picks the two world axes the arrow keys move along from the main direction between gizmo
        /// and camera. vec points from the gizmo toward the camera, and its largest absolute
        /// component selects the axis being looked along. Ties go to X before Y before Z, since
        /// only a strictly larger value wins. The sign then picks a mirrored pair: with the camera
        /// at (0,0,10) and the gizmo at the origin, Z wins with a positive sign, so Right moves +X
        /// and Up moves +Y, while from (0,0,-10) Right moves -X.
        /// </summary>
        private void UpdateKeyboardAxix()
        {
            if (this.keyboardAxisCalculated)
            {
                return;
            }

            var heplerPosition = this.helperTransform3d.Position;

            var viewInfo = this.RenderManager.ActiveCamera3D.Transform.Position;
            Vector3 vec = viewInfo - heplerPosition;

            vec.Normalize();
            bool isXAxis = true, isYAxis = false, isZAxis = false;

            float max = vec.X;

            if (Math.Abs(vec.Y) > Math.Abs(max))
            {
                max = vec.Y;
                isXAxis = false;
                isYAxis = true;
            }

            if (Math.Abs(vec.Z) > Math.Abs(max))
            {
                max = vec.Z;
                isXAxis = false;
                isYAxis = false;
                isZAxis = true;
            }

            if (max > 0)
            {
                if (isXAxis)
                {
                    this.keyboardHorizontalAxis = -Vector3.UnitZ;
                    this.keyboardVertizalAxis = Vector3.UnitY;
                }
                else if (isYAxis)
                {
                    this.keyboardHorizontalAxis = Vector3.UnitX;
                    this.keyboardVertizalAxis = Vector3.UnitZ;
                }
                else if (isZAxis)
                {
                    this.keyboardHorizontalAxis = Vector3.UnitX;
                    this.keyboardVertizalAxis = Vector3.UnitY;
                }
            }
            else
            {
                if (isXAxis)
                {
                    this.keyboardHorizontalAxis = Vector3.UnitZ;
                    this.keyboardVertizalAxis = Vector3.UnitY;
                }
                else if (isYAxis)
                {
                    this.keyboardHorizontalAxis = -Vector3.UnitX;
                    this.keyboardVertizalAxis = Vector3.UnitZ;
                }
                else if (isZAxis)
                {
                    this.keyboardHorizontalAxis = -Vector3.UnitX;
                    this.keyboardVertizalAxis = Vector3.UnitY;
                }
            }
        }

        /// <summary>
        /// Turns a screen drag into a distance along one world axis. The gizmo origin and the point
        /// one unit along the axis are projected to the screen, giving the axis's screen direction
        /// and how many pixels one unit covers. If the axis points straight at the camera, its
        /// projection has zero length and no movement is returned. The value from
        /// Helpers.ProjectVectorAOverVectorB is divided by that screen length, so if one unit spans
        /// 50 pixels and the value is 100, the result is 2.
        /// </summary>
        private float MoveDirection(Vector3 helperPosition, Vector2 mouseDirection, Vector3 axisDirection)
        {
            // Project the helper origin
            var proH = this.activeCamera.Project(ref helperPosition);
            var hOrigPosition = new Vector2(proH.X, proH.Y);

            // Project the helper moved axis
            var axPosition = helperPosition + axisDirection;
            var proA = this.activeCamera.Project(ref axPosition);
            var hDirPosition = new Vector2(proA.X, proA.Y);

            // Calculate projected axis
            Vector2 axisDirectionProj = hOrigPosition - hDirPosition;
            if (axisDirectionProj.Length() == 0)
            {
                return 0;
            }

            // Get movement
            float projectedMove = Helpers.ProjectVectorAOverVectorB(mouseDirection, axisDirectionProj) / axisDirectionProj.Length();

            // Applying snap units
            if (this.MinimumUnits != 0)
            {
                // Truncation toward zero snaps each axis's move for this frame: with MinimumUnits
                // 0.5, 1.3 becomes 1.0 and -0.4 becomes 0.
                projectedMove = (int)(projectedMove / this.MinimumUnits) * this.MinimumUnits;
            }

            return projectedMove;
        }
    }
}
