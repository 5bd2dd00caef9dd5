/*
 * Drags a 2D entity's position with the mouse, optionally snapped to steps of MinimumUnits, and
 * records the move for undo. The base class calls the three overrides in order. The start step
 * captures the starting position and scale and the offset from cursor to entity. Each drag frame
 * places the entity at cursor plus offset and now and then broadcasts a position message. The
 * finish step pushes one undo command and copies the final local position and scale into the
 * entity's view model.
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
    public class MoveHelper2DBehavior : Helper2DBehavior
    {
        /// <summary>
        /// A single instance, created in the constructor, is reused for every throttled update sent
        /// while dragging.
        /// </summary>
        private UpdatePositionMessage message;
        private Vector2 initialPosition;
        private Vector2 initialScale;

        public MoveHelper2DBehavior(ref Dot[] dots)
            : base(ref dots)
        {
            this.message = new UpdatePositionMessage();
        }

        protected override void StartManipulationTransform(ref WaveEngine.Common.Math.Vector2 worldMousePosition)
        {
            base.StartManipulationTransform(ref worldMousePosition);

            this.isDragging = true;
            this.initialPosition = this.targetTransform2D.Position;
            this.initialScale = this.targetTransform2D.Scale;
            // Keeping the cursor-to-entity offset stops the entity's origin from jumping under the
            // cursor on the first drag frame.
            this.centerOffset = this.targetTransform2D.Position - worldMousePosition;

            WaveEditorServices.MessengerService.Send(new CursorChangedMessage(CursorChangedMessage.Cursors.Move));
        }

        protected override void DraggingManipulationTransform(ref WaveEngine.Common.Math.Vector2 worldMousePosition, TimeSpan gameTime)
        {
            base.DraggingManipulationTransform(ref worldMousePosition, gameTime);

            Vector2 finalPosition = worldMousePosition + this.centerOffset;

            if (this.MinimumUnits != 0)
            {
                // Snapping applies to the displacement from the drag start, not to absolute
                // coordinates, so an off-grid starting position keeps its offset. The cast
                // truncates toward zero: with MinimumUnits 2, a diff of 7.3 gives 6 and -7.3 gives
                // -6.
                Vector2 diff = finalPosition - this.initialPosition;
                Vector2 snap;
                snap.X = (int)(diff.X / this.MinimumUnits) * this.MinimumUnits;
                snap.Y = (int)(diff.Y / this.MinimumUnits) * this.MinimumUnits;

                this.transform2D.Position = this.initialPosition + snap;
            }
            else
            {
                this.transform2D.Position = finalPosition;
            }

            // Update scene entity
            this.currentTime -= gameTime;
            // The countdown limits how often the message goes out: with updateMessageTime of 100
            // ms and 16 ms frames, it drops below zero on the seventh frame, sends, and restarts.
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
                InfoType = TransformEntity2DCommand.InfoType.Position,
                EntityPath = this.targetEntity.EntityPath,
                InitialPosition = this.initialPosition,
                FinalPosition = this.targetTransform2D.Position,
                InitialScale = this.initialScale,
                FinalScale = this.targetTransform2D.Scale
            };

            // The command stores position and scale, both before and after, even though InfoType
            // marks it as a position change.
            WaveEditorServices.UndoRedoService.Push(new TransformEntity2DCommand(new List<TransformEntity2DCommand.TransformInfo>() { moveInfo }));

            EntityVM targetEntityVM = WaveEditorServices.ProjectService.FindEntity(this.targetEntity.EntityPath);
            if (targetEntityVM != null)
            {
                ComponentVM transform2DVM = targetEntityVM.FindComponent(typeof(Transform2D), true);
                if (transform2DVM != null)
                {
                    // If the entity or its Transform2D component is not found, only the undo entry
                    // is recorded.
                    transform2DVM.Properties["LocalPosition"].Value = this.targetTransform2D.LocalPosition;
                    transform2DVM.Properties["LocalScale"].Value = this.targetTransform2D.LocalScale;
                }
            }
        }
    }
}
