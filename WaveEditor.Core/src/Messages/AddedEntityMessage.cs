/*
 * Message carrying the view model of an entity that has been added, held in one public field.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class AddedEntityMessage : IMessage
    {
        public EntityVM NewEntity;

        public AddedEntityMessage(EntityVM newEntity)
        {
            this.NewEntity = newEntity;
        }
    }
}
