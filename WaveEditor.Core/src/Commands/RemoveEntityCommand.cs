using System.Collections.Generic;
using WaveEditor.Core.Messages;

namespace WaveEditor.Core.Commands
{
    /// <summary>
    /// Command to allow Undo/Redo for Remove Entity action
    /// </summary>
    public class RemoveEntityCommand : BaseCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveEntityCommand" /> class.
        /// </summary>
        /// <param name="param">The remove entity information</param>
        public RemoveEntityCommand(object param)
            : base(param)
        {
        }

        /// <summary>
        /// Redo the command
        /// </summary>
        public override void Redo()
        {
            // Only a List of RemoveInfo is acted on; any other param does nothing on Redo.
            if (this.param is List<RemoveInfo>)
            {
                var removeInfoList = this.param as List<RemoveInfo>;

                // All paths go out in one RemoveEntityMessage, unlike Undo, which sends one
                // message per entity.
                List<string> entityPathList = new List<string>();
                foreach (var removeInfo in removeInfoList)
                {
                    // Entries with a null or empty path are logged and skipped rather than sent;
                    // the rest are still removed.
                    if (!string.IsNullOrEmpty(removeInfo.EntityPath))
                    {
                        entityPathList.Add(removeInfo.EntityPath);
                    }
                    else
                    {
                        WaveEditorServices.LogService.WriteDebug(this.GetType().Name, "Cannot Redo command complete because Entity is null");
                    }
                }

                // Sent even when every path was skipped, so the message may carry an empty list.
                WaveEditorServices.MessengerService.Send<RemoveEntityMessage>(new RemoveEntityMessage(entityPathList));
            }
        }

        /// <summary>
        /// Undo the command
        /// </summary>
        public override void Undo()
        {
            if (this.param is List<RemoveInfo>)
            {
                foreach (var removeInfo in this.param as List<RemoveInfo>)
                {
                    // Each entity is rebuilt from its stored JSON at its old path; entries with an
                    // empty path are not filtered here.
                    WaveEditorServices.MessengerService.Send<RecreateEntityMessage>(new RecreateEntityMessage(removeInfo.EntityPath, removeInfo.JsonEntity));
                }
            }
            else
            {
                // Logged only when param is not a List of RemoveInfo.
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, "Cannot Undo command complete because Entity is null");
            }
        }

        /// <summary>
        /// Remove Info struct
        /// </summary>
        public struct RemoveInfo
        {
            /// <summary>
            /// The entity path of deleted item
            /// </summary>
            public string EntityPath;

            /// <summary>
            /// The entity json of deleted item
            /// </summary>
            public string JsonEntity;
        }
    }
}
