/*
 * Scales the selected 3D entities from a gizmo with one handle per axis plus a uniform mode.
 * Update compares the left button with the previous frame. The press edge picks the axis under the
 * cursor and snapshots the targets. Held frames turn mouse motion into a displacement along that
 * axis on screen, stretch its handle and scale every target. The release edge restores the gizmo's
 * default shape and pushes one undo command. While the button is up, the gizmo follows the
 * targets' pivot or centroid and the last target's orientation.
 */
using System;
using System.Collections.Generic;
using WaveEditor.Core;
using WaveEditor.Core.Commands;
using WaveEditor.Core.Messages;
using WaveEditor.Viewport.EditorHelpers.Utils;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    /// <summary>
    /// Behavior attached to a Helper3D. It allows to scaling the entity with the help of the helper.
    /// </summary>
    public class ScaleHelper3DBehavior : Helper3DBehavior
    {
        /// <summary>
        /// Previous frame's mouse state; comparing it with the current one separates a press edge,
        /// a held button and a release edge.
        /// </summary>
        private MouseState beforeMouseState;

        /// <summary>
        /// LocalScale of the reference target when the press began; both the unsnapped single-axis
        /// deltas and the uniform mode are sized from it.
        /// </summary>
        private Vector3 currentEntityScale;
        /// <summary>
        /// Per-step change applied to the targets; cleared on every idle frame.
        /// </summary>
        private Vector3 currentDeltaScale;
        /// <summary>
        /// Uniform-mode multiplier, reset to one at each press and grown by each step, so the
        /// targets' scale is the press-time scale times this factor.
        /// </summary>
        private Vector3 accumulatedScale;
        /// <summary>
        /// Cursor position at the last applied step; it only advances when a step changes the
        /// scale, so small moves add up until they pass the snap threshold.
        /// </summary>
        private Vector2 beforeMousePosition;
        /// <summary>
        /// Cubes are the handle ends that UpdateAxis moves along their axis; the axis bars are
        /// placed halfway to them and stretched to match.
        /// </summary>
        private Transform3D cubeXTransform;
        private Transform3D cubeYTransform;
        private Transform3D cubeZTransform;
        private Transform3D axisXTransform;
        private Transform3D axisYTransform;
        private Transform3D axisZTransform;
        /// <summary>
        /// Reference target's LocalScale at press and at release; if the two are equal, no undo
        /// command is recorded.
        /// </summary>
        private Vector3 initialScale;
        private Vector3 finalScale;

        /// <summary>
        /// Initializes a new instance of the ScaleHelper3DBehavior class.
        /// </summary>
        public ScaleHelper3DBehavior()
        {
            this.beforeMousePosition = Vector2.Zero;
        }

        /// <summary>
        /// Resolve all dependencies.
        /// </summary>
        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            // The six handle parts are looked up by child name; Update, UpdateAxis and
            // ResetInnerHelpersTransformations all rely on these references.
            this.cubeXTransform = this.Owner.FindChild("cubeX", false).FindComponent<Transform3D>();
            this.cubeYTransform = this.Owner.FindChild("cubeY", false).FindComponent<Transform3D>();
            this.cubeZTransform = this.Owner.FindChild("cubeZ", false).FindComponent<Transform3D>();
            this.axisXTransform = this.Owner.FindChild("X", false).FindComponent<Transform3D>();
            this.axisYTransform = this.Owner.FindChild("Y", false).FindComponent<Transform3D>();
            this.axisZTransform = this.Owner.FindChild("Z", false).FindComponent<Transform3D>();
        }

        /// <summary>
        /// Update the helper.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            base.Update(gameTime);

            // A hidden helper does nothing; returning here also skips the beforeMouseState update
            // at the end, so the last recorded button state is kept until it shows again.
            if (!this.Owner.IsVisible)
            {
                return;
            }

            if (this.input.MouseState.LeftButton == ButtonState.Press)
            {
                Vector2 mouseDirection;
                // Press edge: runs once per drag, on the first frame the button is down.
                if (this.beforeMouseState.LeftButton == ButtonState.Release)
                {
                    Entity overEntity = this.CheckOver();

                    // CheckOver's result sets currentFreeAxis; the branches below compare it with
                    // UnitX, UnitY, UnitZ and One, and any other value scales nothing.
                    this.UpdateFreeAxis(overEntity);

                    // The last target is the reference whose scale drives the deltas and the undo
                    // check.
                    Transform3D firstTargetTransform = this.TargetEntitiesTransform[this.TargetEntitiesTransform.Count - 1];
                    this.currentEntityScale = firstTargetTransform.LocalScale;
                    this.accumulatedScale = Vector3.One;

                    this.initialScale = firstTargetTransform.LocalScale;
                    // Copy of all targets' transforms at press, matched by index against the live
                    // list on release.
                    this.initialEntitiesTransform = Helpers.CopyTransformList(ref this.TargetEntitiesTransform);
                    this.currentTime = updateMessageTime;
                }

                // Previous minus current position; ScaleDirection builds the on-screen axis the
                // same way (origin minus tip), so the two signs line up.
                mouseDirection = this.beforeMousePosition - this.mousePosition;

                if (this.currentFreeAxis == Vector3.UnitX)
                {
                    // The handle axis in world space follows the helper's rotation, so scaling
                    // along X follows the entity's rotated X.
                    Vector3 unitXRotated = Vector3.Transform(Vector3.UnitX, this.helperTransform3d.Orientation);
                    float displacement3d = this.ScaleDirection(ref mouseDirection, ref this.cubeXTransform, ref this.axisXTransform, unitXRotated);

                    // 'Snap' the result accordingly to the need.
                    if (this.MinimumUnits != 0)
                    {
                        // Truncates toward zero to a multiple of MinimumUnits: with 0.25, 0.6
                        // becomes 0.5 and 0.2 becomes 0.
                        displacement3d = (int)(displacement3d / this.MinimumUnits) * this.MinimumUnits;
                    }

                    // If the user didn't accumulate enough displacement, do not move
                    if (displacement3d != 0)
                    {
                        // The visible handle is stretched by the same displacement used for the
                        // targets.
                        this.UpdateAxis(this.cubeXTransform, this.axisXTransform, unitXRotated, displacement3d);

                        if (this.MinimumUnits != 0)
                        {
                            // Update entities scale hard definition
                            this.currentDeltaScale = Vector3.UnitX * displacement3d;
                            // Snapped mode first truncates each target's X to the grid, then adds
                            // the snapped step: X 1.3 with MinimumUnits 0.5 and a displacement of
                            // 0.5 gives 1.0 + 0.5 = 1.5, keeping results on the grid.
                            foreach (Transform3D targetTransform in this.TargetEntitiesTransform)
                            {
                                var accumulatedDelta = targetTransform.LocalScale;
                                accumulatedDelta.X = (int)(accumulatedDelta.X / this.MinimumUnits) * this.MinimumUnits;

                                targetTransform.LocalScale = accumulatedDelta + this.currentDeltaScale;
                            }
                        }
                        else
                        {
                            // Update entities scale
                            this.currentDeltaScale = this.currentEntityScale * Vector3.UnitX * displacement3d;
                            // Unsnapped mode sizes the delta from the reference target's
                            // press-time scale and adds it to every target alike: a reference X
                            // scale of 2 and a displacement of 0.1 add 0.2 to each target's X.
                            foreach (Transform3D targetTransform in this.TargetEntitiesTransform)
                            {
                                targetTransform.LocalScale += this.currentDeltaScale;
                            }
                        }

                        // Advancing only after an applied step means the next frame measures
                        // motion from here.
                        this.beforeMousePosition = this.mousePosition;
                    }
                }
                else if (this.currentFreeAxis == Vector3.UnitY)
                {
                    // Same steps as the X branch, using the Y handle parts and the Y component.
                    Vector3 unitYRotated = Vector3.Transform(Vector3.UnitY, this.helperTransform3d.Orientation);
                    float displacement3d = this.ScaleDirection(ref mouseDirection, ref this.cubeYTransform, ref this.axisYTransform, unitYRotated);

                    // 'Snap' the result accordingly to the need.
                    if (this.MinimumUnits != 0)
                    {
                        displacement3d = (int)(displacement3d / this.MinimumUnits) * this.MinimumUnits;
                    }

                    // If the user didn't accumulate enough displacement, do not move
                    if (displacement3d != 0)
                    {
                        this.UpdateAxis(this.cubeYTransform, this.axisYTransform, unitYRotated, displacement3d);

                        if (this.MinimumUnits != 0)
                        {
                            // Update entities scale hard definition
                            this.currentDeltaScale = Vector3.UnitY * displacement3d;
                            foreach (Transform3D targetTransform in this.TargetEntitiesTransform)
                            {
                                var accumulatedDelta = targetTransform.LocalScale;
                                accumulatedDelta.Y = (int)(accumulatedDelta.Y / this.MinimumUnits) * this.MinimumUnits;

                                targetTransform.LocalScale = accumulatedDelta + this.currentDeltaScale;
                            }
                        }
                        else
                        {
                            // Update entities scale
                            this.currentDeltaScale = this.currentEntityScale * Vector3.UnitY * displacement3d;
                            foreach (Transform3D targetTransform in this.TargetEntitiesTransform)
                            {
                                targetTransform.LocalScale += this.currentDeltaScale;
                            }
                        }

                        this.beforeMousePosition = this.mousePosition;
                    }
                }
                else if (this.currentFreeAxis == Vector3.UnitZ)
                {
                    // Same steps as the X branch, using the Z handle parts and the Z component.
                    Vector3 unitZRotated = Vector3.Transform(Vector3.UnitZ, this.helperTransform3d.Orientation);
                    float displacement3d = this.ScaleDirection(ref mouseDirection, ref this.cubeZTransform, ref this.axisZTransform, unitZRotated);

                    // 'Snap' the result accordingly to the need.
                    if (this.MinimumUnits != 0)
                    {
                        displacement3d = (int)(displacement3d / this.MinimumUnits) * this.MinimumUnits;
                    }

                    // If the user didn't accumulate enough displacement, do not move
                    if (displacement3d != 0)
                    {
                        this.UpdateAxis(this.cubeZTransform, this.axisZTransform, unitZRotated, displacement3d);

                        if (this.MinimumUnits != 0)
                        {
                            // Update entities scale hard definition
                            this.currentDeltaScale = Vector3.UnitZ * displacement3d;
                            foreach (Transform3D targetTransform in this.TargetEntitiesTransform)
                            {
                                var accumulatedDelta = targetTransform.LocalScale;
                                accumulatedDelta.Z = (int)(accumulatedDelta.Z / this.MinimumUnits) * this.MinimumUnits;

                                targetTransform.LocalScale = accumulatedDelta + this.currentDeltaScale;
                            }
                        }
                        else
                        {
                            // Update entities scale
                            this.currentDeltaScale = this.currentEntityScale * Vector3.UnitZ * displacement3d;
                            foreach (Transform3D targetTransform in this.TargetEntitiesTransform)
                            {
                                targetTransform.LocalScale += this.currentDeltaScale;
                            }
                        }

                        this.beforeMousePosition = this.mousePosition;
                    }
                }
                else if (this.currentFreeAxis == Vector3.One)
                {
                    // Uniform mode: the three rotated axes are used only to stretch all three
                    // handles together.
                    Vector3 unitXRotated = Vector3.Transform(Vector3.UnitX, this.helperTransform3d.Orientation);
                    Vector3 unitYRotated = Vector3.Transform(Vector3.UnitY, this.helperTransform3d.Orientation);
                    Vector3 unitZRotated = Vector3.Transform(Vector3.UnitZ, this.helperTransform3d.Orientation);

                    // Project the vectors to the screen space
                    Vector3 originWorldPosition = this.helperTransform3d.Position;
                    Vector3 projectedVertexTemp = ((Camera)this.activeCamera).Project(ref originWorldPosition);
                    var projectedOrigin = new Vector2(projectedVertexTemp.X, projectedVertexTemp.Y);

                    // Uses the unrotated world X unit to measure how far one world unit spans on
                    // screen at the helper's position.
                    Vector3 unitXWorldPosition = originWorldPosition + Vector3.UnitX;
                    projectedVertexTemp = ((Camera)this.activeCamera).Project(ref unitXWorldPosition);
                    var projectedUnitX = new Vector2(projectedVertexTemp.X, projectedVertexTemp.Y);

                    Vector2 axisScreenDir = projectedOrigin - projectedUnitX;
                    // The mouse motion is measured against the screen's -X direction and divided
                    // by that on-screen length; a zero length yields no displacement instead of a
                    // division by zero.
                    float displacement3d = axisScreenDir.Length() == 0 ? 0 : Helpers.ProjectVectorAOverVectorB(mouseDirection, -Vector2.UnitX) / axisScreenDir.Length();

                    // 'Snap' the result accordingly to the need.
                    if (this.MinimumUnits != 0)
                    {
                        displacement3d = (int)(displacement3d / this.MinimumUnits) * this.MinimumUnits;
                    }

                    // If the user didn't accumulate enough displacement, do not move
                    if (displacement3d != 0)
                    {
                        // One displacement stretches all three handles alike.
                        this.UpdateAxis(this.cubeXTransform, this.axisXTransform, unitXRotated, displacement3d);
                        this.UpdateAxis(this.cubeYTransform, this.axisYTransform, unitYRotated, displacement3d);
                        this.UpdateAxis(this.cubeZTransform, this.axisZTransform, unitZRotated, displacement3d);

                        if (this.MinimumUnits != 0)
                        {
                            // Update entities scale hard definition
                            this.currentDeltaScale = Vector3.One * displacement3d;
                            // Truncates the running factor to the grid before adding the snapped
                            // step, so with MinimumUnits 0.5 the factor moves 1, 1.5, 2.
                            this.accumulatedScale.X = (int)(this.accumulatedScale.X / this.MinimumUnits) * this.MinimumUnits;
                            this.accumulatedScale.Y = (int)(this.accumulatedScale.Y / this.MinimumUnits) * this.MinimumUnits;
                            this.accumulatedScale.Z = (int)(this.accumulatedScale.Z / this.MinimumUnits) * this.MinimumUnits;

                            this.accumulatedScale += this.currentDeltaScale;
                            foreach (Transform3D targetTransform in this.TargetEntitiesTransform)
                            {
                                // With snapping, the accumulated factor is applied to the
                                // press-start scale, as in the unsnapped branch.
                                targetTransform.LocalScale = this.currentEntityScale * this.accumulatedScale;
                            }
                        }
                        else
                        {
                            // Update entities scale
                            this.currentDeltaScale = Vector3.One * displacement3d;
                            // The factor grows by each step, and every target is set to the
                            // reference's press-time scale times it: (2,2,2) with a factor of 1.5
                            // becomes (3,3,3). All targets end with the same scale.
                            this.accumulatedScale += this.currentDeltaScale;
                            foreach (Transform3D targetTransform in this.TargetEntitiesTransform)
                            {
                                targetTransform.LocalScale = this.currentEntityScale * this.accumulatedScale;
                            }
                        }

                        this.beforeMousePosition = this.mousePosition;
                        // Once a uniform step is applied, the press no longer counts as a
                        // selection click, which lets the release record an undo entry. The flag
                        // is static on Helper3DBehavior.
                        Helper3DBehavior.SelectionClickFlag = false;
                    }
                }

                // Throttles UpdateScaleMessage while the button is held: the timer, reset at each
                // press, counts down by frame time and sends only when it drops below zero.
                this.currentTime -= gameTime;
                if (this.currentTime < TimeSpan.Zero)
                {
                    WaveEditorServices.MessengerService.Send(new Core.Messages.UpdateScaleMessage());
                    this.currentTime = this.updateMessageTime;
                }
            }
            else if (this.input.MouseState.LeftButton == ButtonState.Release && this.beforeMouseState.LeftButton == ButtonState.Press)
            {
                // Release edge: the handles return to their default lengths first.
                this.ResetInnerHelpersTransformations();

                // The last target is again the reference; with no targets the start scale is
                // reused, so the equality check below fails and nothing is pushed.
                this.finalScale = this.TargetEntitiesTransform.Count > 0
                    ? this.TargetEntitiesTransform[this.TargetEntitiesTransform.Count - 1].LocalScale
                    : this.initialScale;

                // No undo entry is pushed if the target list changed size during the drag, if the
                // reference target's scale did not change, or if the press ended as a plain selection click.
                if (this.initialEntitiesTransform != null &&
                    this.initialEntitiesTransform.Count == this.TargetEntitiesTransform.Count &&
                    this.initialScale != this.finalScale &&
                    !Helper3DBehavior.SelectionClickFlag)
                {
                    // Flush the undo/redo command
                    var scaleInfoEx = new List<ScaleEntity3DCommand.ScaleInfo>(this.TargetEntitiesTransform.Count);
                    // Pairs the press snapshot with the live list by index, which the count check
                    // above allows.
                    for (int i = 0; i < this.TargetEntitiesTransform.Count; i++)
                    {
                        Transform3D initialTransform = this.initialEntitiesTransform[i];
                        Transform3D finalTransform = this.TargetEntitiesTransform[i];
                        var newScaleInfo = new ScaleEntity3DCommand.ScaleInfo()
                        {
                            EntityPath = finalTransform.Owner.EntityPath,
                            InitialScale = initialTransform.LocalScale,
                            FinalScale = finalTransform.LocalScale,
                        };

                        scaleInfoEx.Add(newScaleInfo);
                    }

                    WaveEditorServices.UndoRedoService.Push(new ScaleEntity3DCommand(scaleInfoEx));
                }

                // A final message is sent on every release, whether or not an undo entry was
                // pushed, and the click flag is cleared for the next press.
                WaveEditorServices.MessengerService.Send(new Core.Messages.UpdateScaleMessage());
                Helper3DBehavior.SelectionClickFlag = false;
            }
            else
            {
                // Button up and not a release edge: the gizmo tracks its targets, and with no
                // targets it stays where it is.
                if (this.TargetEntitiesTransform.Count > 0)
                {
                    Transform3D lastTargetEntity = this.TargetEntitiesTransform[this.TargetEntitiesTransform.Count - 1];

                    // IsPivot places the gizmo on the last target; otherwise it goes to the
                    // centroid of all targets.
                    if (Helper3DBehavior.IsPivot)
                    {
                        this.helperTransform3d.LocalPosition = lastTargetEntity.Position;
                    }
                    else
                    {
                        Vector3 centroid = Helpers.Centroid(TargetEntitiesTransform);
                        this.helperTransform3d.LocalPosition = centroid;
                    }

                    this.helperTransform3d.LocalOrientation = lastTargetEntity.Orientation;

                    this.currentDeltaScale = Vector3.Zero;
                    this.CheckOver();
                    // Keeping this at the cursor on idle frames makes the first pressed frame's
                    // motion start from the last idle position.
                    this.beforeMousePosition = this.mousePosition;

                    this.UpdateScale();
                }
            }

            // Saved last so the next frame can detect press and release edges.
            this.beforeMouseState = this.input.MouseState;
        }

        /// <summary>
        /// Gets the displacement for a concrete axis between two user frame.
        /// </summary>
        /// <param name="mouseDirection">The mouse movement since the previous position.</param>
        /// <param name="cubeTransform">The cube transform.</param>
        /// <param name="axisTransform">The axix transform.</param>
        /// <param name="axisDirection">The direction of the axis.</param>
        /// <returns>The postitive or negative displacement based on the mouse movement.</returns>
        private float ScaleDirection(ref Vector2 mouseDirection, ref Transform3D cubeTransform, ref Transform3D axisTransform, Vector3 axisDirection)
        {
            // The axis is measured on screen from the cube's current position, so the result
            // tracks the handle as it stretches.
            Vector3 originWorldPosition = cubeTransform.Position;
            Vector3 projectedVertexTemp = ((Camera)this.activeCamera).Project(ref originWorldPosition);
            var projectedOrigin = new Vector2(projectedVertexTemp.X, projectedVertexTemp.Y);

            Vector3 axisWorldPosition = originWorldPosition + axisDirection;
            projectedVertexTemp = ((Camera)this.activeCamera).Project(ref axisWorldPosition);
            var projectedAxis = new Vector2(projectedVertexTemp.X, projectedVertexTemp.Y);

            Vector2 axisScreenDir = projectedOrigin - projectedAxis;
            // An axis pointing straight at the camera has no on-screen length, and returning 0
            // avoids dividing by it.
            if (axisScreenDir.Length() == 0)
            {
                return 0;
            }

            // Dividing by the on-screen length of one world unit along the axis expresses the
            // motion per world unit rather than per pixel.
            return Helpers.ProjectVectorAOverVectorB(mouseDirection, axisScreenDir) / axisScreenDir.Length();
        }

        /// <summary>
        /// Moves the cube in world space along the rotated axis by the displacement. It then puts
        /// the bar halfway between the helper origin and the cube in local space, and sets the
        /// bar's Y scale to the cube's local distance from the origin, so the bar length follows
        /// the cube.
        /// </summary>
        private void UpdateAxis(
            Transform3D cubeTransform, 
            Transform3D axisTransform, 
            Vector3 axis,
            float displacement3d)
        {
            // Update the cube position
            Vector3 inFront = cubeTransform.Position;
            inFront += axis * displacement3d;
            cubeTransform.Position = inFront;

            // Update the axis scale and position
            Vector3 lengthAxis = cubeTransform.LocalPosition;
            axisTransform.LocalPosition = lengthAxis / 2;
            Vector3 localScaleAxis = axisTransform.LocalScale;
            localScaleAxis.Y = lengthAxis.Length();
            axisTransform.LocalScale = localScaleAxis;
        }

        private void ResetInnerHelpersTransformations()
        {
            // Each cube sits at DefaultOffset on its own axis and each bar at half that, with a
            // bar length of DefaultOffset minus CubeAxisScale; this shape is restored on every
            // release.
            float axisHeight = ScaleHelper3D.DefaultOffset - ScaleHelper3D.CubeAxisScale;

            // X Axis
            this.cubeXTransform.LocalPosition = new Vector3(ScaleHelper3D.DefaultOffset, 0f, 0f);
            this.axisXTransform.LocalPosition = new Vector3(ScaleHelper3D.DefaultOffset / 2.0f, 0f, 0f);
            this.axisXTransform.LocalScale = new Vector3(1f, axisHeight, 1f);

            // Y Axis
            this.cubeYTransform.LocalPosition = new Vector3(0f, ScaleHelper3D.DefaultOffset, 0f);
            this.axisYTransform.LocalPosition = new Vector3(0f, ScaleHelper3D.DefaultOffset / 2.0f, 0f);
            this.axisYTransform.LocalScale = new Vector3(1f, axisHeight, 1f);

            // Z Axis
            this.cubeZTransform.LocalPosition = new Vector3(0f, 0f, ScaleHelper3D.DefaultOffset);
            this.axisZTransform.LocalPosition = new Vector3(0f, 0f, ScaleHelper3D.DefaultOffset / 2.0f);
            this.axisZTransform.LocalScale = new Vector3(1f, axisHeight, 1f);
        }
    }
}
