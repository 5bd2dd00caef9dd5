using System.Collections.Generic;
using WaveEditor.Core.Messages;

namespace WaveEditor.Core.Commands
{
    using WaveEngine.Common.Math;

    /// <summary>
    /// Command to allow Undo/Redo for Rotation gizmo action (only for 3D)
    /// </summary>
    public class RotateEntity3DCommand : BaseCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RotateEntity3DCommand" /> class.
        /// </summary>
        /// <param name="param">The rotate entity information</param>
        public RotateEntity3DCommand(List<RotateInfo> param)
            : base(param)
        {
        }

        /// <summary>
        /// Redo the command
        /// </summary>
        public override void Redo()
        {
            // Param is typed as List of RotateInfo by the constructor, so this check only fails
            // for a null list.
            if (this.param is List<RotateInfo>)
            {
                foreach (var removeInfo in this.param as List<RotateInfo>)
                {
                    // Redo applies the absolute FinalOrientation instead of a delta, so replaying
                    // twice gives the same result.
                    RotateEntity3DMessage message = new RotateEntity3DMessage(removeInfo.EntityPath, removeInfo.FinalOrientation);
                    WaveEditorServices.MessengerService.Send<RotateEntity3DMessage>(message);
                }
            }
        }

        /// <summary>
        /// Undo the command
        /// </summary>
        public override void Undo()
        {
            // A null list makes Undo do nothing.
            if (this.param is List<RotateInfo>)
            {
                foreach (var removeInfo in this.param as List<RotateInfo>)
                {
                    // Restores the absolute InitialOrientation captured before the gizmo drag.
                    RotateEntity3DMessage message = new RotateEntity3DMessage(removeInfo.EntityPath, removeInfo.InitialOrientation);
                    WaveEditorServices.MessengerService.Send<RotateEntity3DMessage>(message);
                }
            }
        }

        /// <summary>
        /// Rotate info struct
        /// </summary>
        public struct RotateInfo
        {
            /// <summary>
            /// The entity path of rotated entity
            /// </summary>
            public string EntityPath;

            /// <summary>
            /// The initial orientation of entity
            /// </summary>
            public Quaternion InitialOrientation;

            /// <summary>
            /// The final orientation of entity
            /// </summary>
            public Quaternion FinalOrientation;
        }
    }
}
