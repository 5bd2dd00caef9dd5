/*
 * Turns a mouse drag on a 2D helper into a scale change. The press records the cursor's offset
 * from the helper's center and the helper's scale. Each drag frame sets the scale from the
 * cursor's current distance to that center, and the target follows through scaleFactor. The
 * release pushes an undo command and writes the result into the project's entity.
 */
using System;
using WaveEditor.Core;
using WaveEditor.Core.Commands;
using WaveEngine.Common.Math;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    public class ScaleHelper2DBehavior : Helper2DBehavior
    {
        private Vector2 initialScale;
        private float initialDistance;

        /// <summary>
        /// Created once here and reused for every throttled send during drags.
        /// </summary>
        private WaveEditor.Core.Messages.UpdateScaleMessage message;

        public ScaleHelper2DBehavior(ref Dot[] dots) : base(ref dots)
        {
            this.message = new WaveEditor.Core.Messages.UpdateScaleMessage();
        }

        protected override void StartManipulationTransform(ref Vector2 worldMousePosition)
        {
            base.StartManipulationTransform(ref worldMousePosition);

            this.isDragging = true;
            this.centerOffset = this.transform2D.Position - worldMousePosition;
            this.initialScale = this.transform2D.Scale;
            // Distance from the helper's center to the press point; later frames divide by it, so
            // scaling is relative to where the drag began.
            this.initialDistance = this.centerOffset.Length();

            WaveEditorServices.MessengerService.Send(new Core.Messages.CursorChangedMessage(Core.Messages.CursorChangedMessage.Cursors.Scale));
        }

        protected override void DraggingManipulationTransform(ref Vector2 worldMousePosition, TimeSpan gameTime)
        {
            base.DraggingManipulationTransform(ref worldMousePosition, gameTime);

            var currentOffset = this.transform2D.Position - worldMousePosition;
            // Ratio of distances times the start scale: pressing 2 units out at scale (1,1) and
            // dragging to 3 units out gives (1.5,1.5).
            var transformedScale = currentOffset.Length() * this.initialScale / this.initialDistance;

            //Snap the value
            if (this.MinimumUnits != 0)
            {
                Vector2 scaleValue;
                // Truncates toward zero to a multiple of MinimumUnits: with 0.5, a raw 1.7 becomes
                // 1.5 and a raw 0.4 becomes 0.
                var valueX = (int)(transformedScale.X / this.MinimumUnits) * this.MinimumUnits;
                var valueY = (int)(transformedScale.Y / this.MinimumUnits) * this.MinimumUnits;
                // A component that snaps to zero falls back to its start value, so snapping never
                // collapses the helper on that axis.
                scaleValue.X = valueX == 0 ? this.initialScale.X : valueX;
                scaleValue.Y = valueY == 0 ? this.initialScale.Y : valueY;

                this.transform2D.Scale = scaleValue;
            }
            else
            {
                this.transform2D.Scale = transformedScale;
            }

            this.targetTransform2D.Scale = this.transform2D.Scale * scaleFactor;

            // Countdown throttle: the message goes out once the remaining time drops below zero,
            // then the timer restarts.
            this.currentTime -= gameTime;
            if (this.currentTime < TimeSpan.Zero)
            {
                WaveEditorServices.MessengerService.Send(this.message);
                this.currentTime = this.updateMessageTime;
            }
        }

        protected override void FinishManipulationTransform()
        {
            base.FinishManipulationTransform();

            // Records the helper's scale at the start and end of the drag as one undoable step.
            var newScaleInfo = new TransformEntity2DCommand.TransformInfo()
            {
                EntityPath = this.targetEntity.EntityPath,
                InfoType = TransformEntity2DCommand.InfoType.Scale,
                InitialScale = this.initialScale,
                FinalScale = this.transform2D.Scale,
            };

            WaveEditorServices.UndoRedoService.Push(new TransformEntity2DCommand(new System.Collections.Generic.List<TransformEntity2DCommand.TransformInfo>() { newScaleInfo }));

            // Update target entity components
            var entity = WaveEditorServices.ProjectService.FindEntity(this.targetEntity.EntityPath);
            if (entity != null)
            {
                var component = entity.FindComponent(typeof(WaveEngine.Framework.Graphics.Transform2D), true);
                if (component != null)
                {
                    // Writes the target's local scale through the component's property set, so the
                    // entity found by path in the project carries the same local scale as the
                    // viewport target.
                    component.Properties["LocalScale"].Value = this.targetTransform2D.LocalScale;
                }
            }
        }
    }
}
