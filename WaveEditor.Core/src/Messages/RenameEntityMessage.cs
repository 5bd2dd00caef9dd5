/*
 * Message carrying an entity's old and new names together with its view model; the constructor
 * parameter entityModel fills the Entity field.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class RenameEntityMessage : IMessage
    {
        public string OldName;

        public string NewName;

        public EntityVM Entity;

        public RenameEntityMessage(string oldName, string newName, EntityVM entityModel)
        {
            this.OldName = oldName;
            this.NewName = newName;
            this.Entity = entityModel;
        }
    }
}
