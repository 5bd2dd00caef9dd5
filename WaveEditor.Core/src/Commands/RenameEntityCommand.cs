/*
 * Undoable rename of one entity view model. Redo sets its name to NewName and Undo sets it back to
 * OldName. Each then sends a rename message whose first two arguments are the name being left and
 * the name being applied.
 */
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Commands
{
    public class RenameEntityCommand : BaseCommand
    {
        public string OldName;

        public string NewName;

        public RenameEntityCommand(EntityVM param, string oldName, string newName)
            : base(param)
        {
            this.NewName = newName;
            this.OldName = oldName;
        }

        public override void Redo()
        {
            if (param is EntityVM)
            {
                EntityVM entity = (EntityVM)param;
                // The name is set before the message is sent, so the entity passed with the
                // message already carries the new name.
                entity.Name = this.NewName;

                WaveEditorServices.MessengerService.Send<RenameEntityMessage>((new RenameEntityMessage(OldName, NewName, entity)));
            }
        }

        public override void Undo()
        {
            if (param is EntityVM)
            {
                EntityVM entity = (EntityVM)param;
                entity.Name = this.OldName;
                WaveEditorServices.MessengerService.Send<RenameEntityMessage>((new RenameEntityMessage(NewName, OldName, entity)));
            }
        }
    }
}
