/*
 * Message carrying one entity view model, which the constructor stores in its EntityVM field.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreatePrefabMessage : IMessage
    {
        public EntityVM EntityVM;

        public CreatePrefabMessage(EntityVM entityVM)
        {
            this.EntityVM = entityVM;
        }
    }
}
