using System.Collections.Generic;
using WaveEditor.Core.Messages;

namespace WaveEditor.Core.Commands
{
    /// <summary>
    /// Command to allow Undo/Redo for Selected entities actions
    /// </summary>
    public class SelectEntityCommand : BaseCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectEntityCommand" /> class.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        public SelectEntityCommand(object param)
            : base(param)
        {
        }

        /// <summary>
        /// Redo the command
        /// </summary>
        public override void Redo()
        {
            // SelectedInfo is a struct, so param holds a boxed copy and the check also rejects
            // null.
            if (this.param is SelectedInfo)
            {
                // Unboxing copies the struct, but the two lists inside are still the same shared
                // references.
                var selectedInfo = (SelectedInfo)this.param;
                WaveEditorServices.MessengerService.Send<SelectEntityMessage>(new SelectEntityMessage(selectedInfo.CurrentSelectedEntities));
            }
        }

        /// <summary>
        /// Undo the command
        /// </summary>
        public override void Undo()
        {
            // Any other param type makes Undo do nothing.
            if (this.param is SelectedInfo)
            {
                var selectedInfo = (SelectedInfo)this.param;
                // Restores the whole earlier selection, not a difference from the current one.
                WaveEditorServices.MessengerService.Send<SelectEntityMessage>(new SelectEntityMessage(selectedInfo.BeforeSelectedEntities));
            }
        }

        /// <summary>
        /// Selected Info struct
        /// </summary>
        public struct SelectedInfo
        {
            /// <summary>
            /// The before information
            /// </summary>
            public List<string> BeforeSelectedEntities;

            /// <summary>
            /// The current information
            /// </summary>
            public List<string> CurrentSelectedEntities;
        }
    }
}
