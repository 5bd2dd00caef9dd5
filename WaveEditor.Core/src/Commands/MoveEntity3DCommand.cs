/*
 * Undoable move of one or more 3D entities. Each MoveInfo records an entity path with its position
 * before and after the move. Redo sends a move message carrying each final position and Undo one
 * carrying each initial position, in list order. If param is null or not a MoveInfo list, both do
 * nothing.
 */
using System.Collections.Generic;
using WaveEditor.Core.Messages;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Commands
{
    public class MoveEntity3DCommand : BaseCommand
    {
        public struct MoveInfo
        {
            public string EntityPath;
            public Vector3 InitialPosition;
            public Vector3 FinalPosition;
        }

        public MoveEntity3DCommand(List<MoveInfo> param)
            : base(param)
        {
        }

        public override void Redo()
        {
            if (param is List<MoveInfo>)
            {
                foreach (var info in param as List<MoveInfo>)
                {
                    WaveEditorServices.MessengerService.Send<MoveEntity3DMessage>(new MoveEntity3DMessage(info.EntityPath, info.FinalPosition));
                }
            }
        }

        public override void Undo()
        {
            if (param is List<MoveInfo>)
            {
                foreach (var info in param as List<MoveInfo>)
                {
                    WaveEditorServices.MessengerService.Send<MoveEntity3DMessage>(new MoveEntity3DMessage(info.EntityPath, info.InitialPosition));
                }
            }
        }
    }
}
