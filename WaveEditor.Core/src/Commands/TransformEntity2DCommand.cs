/*
 * Undoable 2D transform of one or more entities. Each TransformInfo holds an entity path, before
 * and after values for position, rotation and scale, and flags marking which of the three changed.
 * Redo sends move, rotate and scale messages with the final values and Undo sends them with the
 * initial values, but only for flagged parts. Values for unflagged parts are never read. A null or
 * non-list param does nothing.
 */
using System;
using System.Collections.Generic;
using WaveEditor.Core.Messages;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Commands
{
    public class TransformEntity2DCommand : BaseCommand
    {
        /// <summary>
        /// Bit flags, so one change can combine parts: Position | Scale is 5, which sends a move
        /// and a scale message but no rotation; None sends nothing.
        /// </summary>
        [Flags]
        public enum InfoType
        {
            None = 0,
            Position = 1,
            Rotation = 2,
            Scale = 4
        }

        public struct TransformInfo
        {
            public string EntityPath;
            public InfoType InfoType;
            public Vector2 InitialPosition;
            public Vector2 FinalPosition;
            public Vector2 InitialScale;
            public Vector2 FinalScale;
            public float InitialRotation;
            public float FinalRotation;
        }

        public TransformEntity2DCommand(List<TransformInfo> param)
            : base(param)
        {
        }

        public override void Redo()
        {
            if (param is List<TransformInfo>)
            {
                foreach (var info in param as List<TransformInfo>)
                {
                    // Each test masks one bit. For InfoType 3 (Position | Rotation), 3 & 1 == 1
                    // sends the move, 3 & 2 == 2 sends the rotation and 3 & 4 == 0 skips the
                    // scale.
                    if ((info.InfoType & InfoType.Position) == InfoType.Position)
                    { 
                        WaveEditorServices.MessengerService.Send<MoveEntity2DMessage>(new MoveEntity2DMessage(info.EntityPath, info.FinalPosition));
                    }

                    if ((info.InfoType & InfoType.Rotation) == InfoType.Rotation)
                    {
                        WaveEditorServices.MessengerService.Send<RotateEntity2DMessage>(new RotateEntity2DMessage(info.EntityPath, info.FinalRotation));
                    }

                    if ((info.InfoType & InfoType.Scale) == InfoType.Scale)
                    {
                        WaveEditorServices.MessengerService.Send<ScaleEntity2DMessage>(new ScaleEntity2DMessage(info.EntityPath, info.FinalScale));
                    }
                }
            }
        }

        public override void Undo()
        {
            if (param is List<TransformInfo>)
            {
                foreach (var info in param as List<TransformInfo>)
                {
                    // Same checks and the same position, rotation, scale order as Redo, but
                    // restoring the initial values.
                    if ((info.InfoType & InfoType.Position) == InfoType.Position)
                    {
                        WaveEditorServices.MessengerService.Send<MoveEntity2DMessage>(new MoveEntity2DMessage(info.EntityPath, info.InitialPosition));
                    }

                    if ((info.InfoType & InfoType.Rotation) == InfoType.Rotation)
                    {
                        WaveEditorServices.MessengerService.Send<RotateEntity2DMessage>(new RotateEntity2DMessage(info.EntityPath, info.InitialRotation));
                    }

                    if ((info.InfoType & InfoType.Scale) == InfoType.Scale)
                    {
                        WaveEditorServices.MessengerService.Send<ScaleEntity2DMessage>(new ScaleEntity2DMessage(info.EntityPath, info.InitialScale));
                    }
                }
            }
        }
    }
}
