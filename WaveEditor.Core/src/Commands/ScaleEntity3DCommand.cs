using System.Collections.Generic;
using WaveEditor.Core.Messages;

namespace WaveEditor.Core.Commands
{
    using WaveEngine.Common.Math;

    /// <summary>
    /// Command to allow Undo/Redo for Scale gizmo action (only for 3D)
    /// </summary>
    public class ScaleEntity3DCommand : BaseCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleEntity3DCommand" /> class.
        /// </summary>
        /// <param name="param">The scale entity information</param>
        public ScaleEntity3DCommand(List<ScaleInfo> param)
            : base(param)
        {
        }

        /// <summary>
        /// Redo the command
        /// </summary>
        public override void Redo()
        {
            // Only fails when the list passed in was null.
            if (this.param is List<ScaleInfo>)
            {
                foreach (var removeInfo in this.param as List<ScaleInfo>)
                {
                    // Sends absolute FinalScale, not a scale factor, so repeated Redo is
                    // idempotent.
                    ScaleEntity3DMessage message = new ScaleEntity3DMessage(removeInfo.EntityPath, removeInfo.FinalScale);
                    WaveEditorServices.MessengerService.Send<ScaleEntity3DMessage>(message);
                }
            }
        }

        /// <summary>
        /// Undo the command
        /// </summary>
        public override void Undo()
        {
            // A null list makes Undo a no-op.
            if (this.param is List<ScaleInfo>)
            {
                foreach (var removeInfo in this.param as List<ScaleInfo>)
                {
                    // Restores the absolute InitialScale captured before the gizmo drag.
                    ScaleEntity3DMessage message = new ScaleEntity3DMessage(removeInfo.EntityPath, removeInfo.InitialScale);
                    WaveEditorServices.MessengerService.Send<ScaleEntity3DMessage>(message);
                }
            }
        }

        /// <summary>
        /// Scale info struct
        /// </summary>
        public struct ScaleInfo
        {
            /// <summary>
            /// The entity path of scaled entity
            /// </summary>
            public string EntityPath;

            /// <summary>
            /// The initial scale of entity
            /// </summary>
            public Vector3 InitialScale;

            /// <summary>
            /// The final scale of entity
            /// </summary>
            public Vector3 FinalScale;
        }
    }
}
