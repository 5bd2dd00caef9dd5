/*
 * Rotates the selected 3D entities by dragging a rotation gizmo about one axis at a time, and
 * records the result as one undo command. Update follows the left button through press, hold,
 * release and idle. The press picks the axis and copies the target transforms; each held frame
 * turns the gizmo and every target by an angle taken from the screen drag. Release pushes the
 * command, and idle keeps the gizmo over the targets. beforeMouseState and beforeMousePosition
 * hold the previous frame's input for edge detection and for measuring the drag.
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
    public class RotateHelper3DBehavior : Helper3DBehavior
    {
        private MouseState beforeMouseState;
        private Vector2 beforeMousePosition;
        /// <summary>
        /// Orientation of the last target at the press. It also sets the local-mode axes used to
        /// read the drag, so those axes stay fixed for the whole drag.
        /// </summary>
        private Quaternion initialOrientation;
        private Quaternion finalOrientation;

        public RotateHelper3DBehavior()
        {
        }

        protected override void Update(TimeSpan gameTime)
        {
            base.Update(gameTime);

            if (this.Owner.IsVisible)
            {
                this.UpdateScale();
                
                if (this.input.MouseState.LeftButton == ButtonState.Pressed)
                {
                    // Indexing Count - 1 needs at least one target when the button goes down.
                    if (this.beforeMouseState.LeftButton == ButtonState.Released)
                    {
                        Entity overHelperEntity = this.CheckOver();

                        this.UpdateFreeAxis(overHelperEntity);

                        this.initialOrientation = this.TargetEntitiesTransform[this.TargetEntitiesTransform.Count - 1].LocalOrientation;
                        this.initialEntitiesTransform = Helpers.CopyTransformList(ref this.TargetEntitiesTransform);
                        this.currentTime = this.updateMessageTime;
                    }

                    // Both this vector and the screen axis in RotateDirection are taken in
                    // reverse, so their signs cancel.
                    Vector2 mouseDisplacement = this.beforeMousePosition - mousePosition;

                    var heplerPosition = this.helperTransform3d.LocalPosition;

                    var auxOrientation = this.helperTransform3d.LocalOrientation;

                    float dotResult = 0;
                    // Only the first free axis is used, whereas the move gizmo sums all free axes.
                    // The drag is read along a different axis from the one turned about: for
                    // rotation about X it is measured along the projected Z axis, about Y along X,
                    // and about Z along Y.
                    if (this.currentFreeAxis.X > 0)
                    {
                        var projectedAxis = IsLocal ? Vector3.Transform(Vector3.UnitZ, this.initialOrientation) : Vector3.UnitZ;
                        dotResult = this.RotateDirection(heplerPosition, mouseDisplacement, projectedAxis);

                        // Snapping truncates this frame's angle toward zero. Because
                        // beforeMousePosition advances only when dotResult is nonzero, smaller
                        // drags keep adding up until they reach a step.
                        if (this.MinimumUnits != 0)
                        {
                            dotResult = (int)(dotResult / this.MinimumUnits) * (this.MinimumUnits);
                        }

                        // The value is used as an angle in radians: if the measuring axis spans 80
                        // pixels per unit and the projected drag is 40, the turn is 0.5 radians.
                        auxOrientation = Quaternion.Multiply(auxOrientation, Quaternion.CreateFromAxisAngle(Vector3.UnitX, dotResult));
                    }
                    else if (this.currentFreeAxis.Y > 0)
                    {
                        var projectedAxis = IsLocal ? Vector3.Transform(Vector3.UnitX, this.initialOrientation) : Vector3.UnitX;

                        dotResult = this.RotateDirection(heplerPosition, mouseDisplacement, projectedAxis);
                        if (this.MinimumUnits != 0)
                        {
                            dotResult = (int)(dotResult / this.MinimumUnits) * (this.MinimumUnits);
                        }
                        auxOrientation = Quaternion.Multiply(auxOrientation, Quaternion.CreateFromAxisAngle(Vector3.UnitY, dotResult));
                    }
                    else if (this.currentFreeAxis.Z > 0)
                    {
                        var projectedAxis = IsLocal ? Vector3.Transform(Vector3.UnitY, this.initialOrientation) : Vector3.UnitY;
                        dotResult = this.RotateDirection(heplerPosition, mouseDisplacement, projectedAxis);

                        if (this.MinimumUnits != 0)
                        {
                            dotResult = (int)(dotResult / this.MinimumUnits) * (this.MinimumUnits);
                        }

                        auxOrientation = Quaternion.Multiply(auxOrientation, Quaternion.CreateFromAxisAngle(Vector3.UnitZ, dotResult));
                    }

                    // Update scene entity
                    this.currentTime -= gameTime;
                    if (dotResult != 0)
                    {
                        this.helperTransform3d.LocalOrientation = auxOrientation;
                        // The turning axis is picked with the same X, then Y, then Z priority as
                        // the branches above, so it matches the rotation applied to the gizmo.
                        var rotationAxis = this.currentFreeAxis.X > 0 ? Vector3.UnitX : (this.currentFreeAxis.Y > 0 ? Vector3.UnitY : Vector3.UnitZ);
                        foreach (var transform3d in this.TargetEntitiesTransform)
                        {
                            // Each target turns from its own orientation. Outside local mode the
                            // world axis is moved into the target's frame, because the rotation
                            // multiplies on the target's side.
                            var targetAxis = IsLocal ? rotationAxis : Vector3.Transform(rotationAxis, Quaternion.Inverse(transform3d.LocalOrientation));
                            transform3d.LocalOrientation = Quaternion.Multiply(transform3d.LocalOrientation, Quaternion.CreateFromAxisAngle(targetAxis, dotResult));
                        }

                        if (this.currentTime < TimeSpan.Zero)
                        {
                            WaveEditorServices.MessengerService.Send(new UpdateRotationMessage());
                            this.currentTime = this.updateMessageTime;
                        }

                        this.beforeMousePosition = mousePosition;

                        // Clearing the flag marks the press as a drag, so the release may record
                        // an undo entry.
                        SelectionClickFlag = false;
                    }
                }
                else
                {
                    if (this.beforeMouseState.LeftButton == ButtonState.Pressed)
                    {
                        // On release the command is pushed only if a copy exists, the target count
                        // is unchanged, the gizmo's world orientation differs from the last
                        // target's orientation at the press, and the press was not a selection
                        // click. Copied and current transforms are paired by index.
                        this.finalOrientation = this.helperTransform3d.Orientation;
                        if (this.initialEntitiesTransform != null &&
                            this.initialEntitiesTransform.Count == this.TargetEntitiesTransform.Count &&
                            this.initialOrientation != this.finalOrientation &&
                            !SelectionClickFlag)
                        {
                            // Create list of info
                            List<RotateEntity3DCommand.RotateInfo> moveInfos = new List<RotateEntity3DCommand.RotateInfo>(this.TargetEntitiesTransform.Count);
                            for (int i = 0; i < this.TargetEntitiesTransform.Count; i++)
                            {
                                var initialTransform = this.initialEntitiesTransform[i];
                                var finalTransform = this.TargetEntitiesTransform[i];

                                RotateEntity3DCommand.RotateInfo tInfo = new RotateEntity3DCommand.RotateInfo()
                                {
                                    EntityPath = finalTransform.Owner.EntityPath,
                                    InitialOrientation = initialTransform.LocalOrientation,
                                    FinalOrientation = finalTransform.LocalOrientation
                                };
                                moveInfos.Add(tInfo);
                            }

                            // Create undo-redo command and push
                            WaveEditorServices.UndoRedoService.Push(new RotateEntity3DCommand(moveInfos));
                        }

                        // Update SceneExplorer
                        WaveEditorServices.MessengerService.Send(new UpdateRotationMessage());

                        SelectionClickFlag = false;
                    }
                    else if (this.TargetEntitiesTransform != null && this.TargetEntitiesTransform.Count > 0)
                    {
                        // While idle, the gizmo sits on the last target's world position in pivot
                        // mode or on the centroid otherwise. It takes that target's orientation in
                        // local mode and the view orientation otherwise.
                        Transform3D target = this.TargetEntitiesTransform[this.TargetEntitiesTransform.Count - 1];

                        if (IsPivot)
                        {
                            //Locate helper over the target
                            this.helperTransform3d.LocalPosition = target.Position;
                        }
                        else
                        {
                            //Locate helper over the centroid of the targets
                            var position = Helpers.Centroid(this.TargetEntitiesTransform);
                            this.helperTransform3d.LocalPosition = position;
                        }

                        this.helperTransform3d.LocalOrientation = IsLocal ? target.Orientation : ViewOrientation;
                    }

                    this.CheckOver();
                    // Tracking the cursor while idle makes the next drag start from the last idle
                    // position.
                    this.beforeMousePosition = mousePosition;
                }
            }

            // Update input values
            this.beforeMouseState = this.input.MouseState;
        }

        /// <summary>
        /// Returns the drag along one axis's screen direction divided by the number of pixels one
        /// unit of that axis covers. It returns 0 when the axis points at the camera and projects
        /// to zero length, and leaves snapping to the caller.
        /// </summary>
        private float RotateDirection(Vector3 helperPosition, Vector2 mouseDirection, Vector3 axisDirection)
        {
            // Project the helper origin
            var proH = this.activeCamera.Project(ref helperPosition);
            var hOrigPosition = new Vector2(proH.X, proH.Y);

            // Project the helper moved axis
            var axPosition = helperPosition + axisDirection;
            var proA = this.activeCamera.Project(ref axPosition);
            var hDirPosition = new Vector2(proA.X, proA.Y);

            Vector2 axisDirectionProj = hOrigPosition - hDirPosition;

            float axisLength = axisDirectionProj.Length();
            if (axisLength == 0)
            {
                return 0;
            }

            return Helpers.ProjectVectorAOverVectorB(mouseDirection, axisDirectionProj) / axisLength;
        }
    }
}
