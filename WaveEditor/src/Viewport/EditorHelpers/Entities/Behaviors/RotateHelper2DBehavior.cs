/*
 * Rotates a 2D entity by dragging around its center and records the rotation for undo. The start
 * step captures the center, the vector from center to cursor and the starting angle. Each drag
 * frame sets the rotation to that starting angle plus the angle between the current and starting
 * cursor vectors, snapped if MinimumUnits is set. The finish step pushes one undo command and
 * copies the local orientation into the entity's view model.
 */
using WaveEditor.Core;
using WaveEditor.Core.ViewModels;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Commands;

using System;
using System.Collections.Generic;

using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Common.Math;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    public class RotateHelper2DBehavior : Helper2DBehavior
    {
        private Vector2 initialDirectionVector;
        private float initialAngle;
        private Vector2 initialCenter;
        private UpdateRotationMessage message;

        public RotateHelper2DBehavior(ref Dot[] dots)
            : base(ref dots)
        {
            this.message = new UpdateRotationMessage();
        }

        protected override void StartManipulationTransform(ref WaveEngine.Common.Math.Vector2 worldMousePosition)
        {
            base.StartManipulationTransform(ref worldMousePosition);

            this.isDragging = true;
            this.initialCenter = this.transform2D.Position;
            // Every later angle is measured against this fixed vector, so the rotation is worked
            // out afresh from the start on each frame rather than built up from per-frame changes.
            this.initialDirectionVector = worldMousePosition - this.initialCenter;
            this.initialAngle = this.transform2D.Rotation;

            WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.Rotate));
        }

        protected override void DraggingManipulationTransform(ref WaveEngine.Common.Math.Vector2 worldMousePosition, TimeSpan gameTime)
        {
            base.DraggingManipulationTransform(ref worldMousePosition, gameTime);

            float finalAngle = Vector2.Angle(worldMousePosition - this.initialCenter, this.initialDirectionVector);

            if (this.MinimumUnits != 0)
            {
                // Truncation toward zero snaps the turn, not the absolute angle: with MinimumUnits
                // 0.2, a turn of 0.5 adds 0.4 to initialAngle.
                finalAngle = (int)(finalAngle / this.MinimumUnits) * (this.MinimumUnits);
            }

            this.transform2D.Rotation = this.initialAngle + finalAngle;

            // Update scene entity
            this.currentTime -= gameTime;
            // Throttles the rotation message to roughly one per updateMessageTime while dragging.
            if (this.currentTime < TimeSpan.Zero)
            {
                WaveEditorServices.MessengerService.Send(this.message);
                this.currentTime = this.updateMessageTime;
            }
        }

        protected override void FinishManipulationTransform()
        {
            base.FinishManipulationTransform();

            TransformEntity2DCommand.TransformInfo moveInfo = new TransformEntity2DCommand.TransformInfo()
            {
                EntityPath = this.targetEntity.EntityPath,
                InfoType = TransformEntity2DCommand.InfoType.Rotation,
                InitialRotation = this.initialAngle,
                FinalRotation = this.transform2D.Rotation
            };

            // The undo entry keeps the start and end rotation. The view model is then updated so
            // the component data matches the scene, a step skipped if the entity or its
            // Transform2D component is not found.
            WaveEditorServices.UndoRedoService.Push(new TransformEntity2DCommand(new List<TransformEntity2DCommand.TransformInfo>() { moveInfo }));

            EntityVM targetEntityVM = WaveEditorServices.ProjectService.FindEntity(this.targetEntity.EntityPath);
            if (targetEntityVM != null)
            {
                ComponentVM transform2DVM = targetEntityVM.FindComponent(typeof(Transform2D), true);
                if (transform2DVM != null)
                {
                    transform2DVM.Properties["LocalOrientation"].Value = this.targetTransform2D.LocalOrientation;
                }
            }
        }
    }
}
