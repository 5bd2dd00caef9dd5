/*
 * Message carrying one entity view model, which the constructor stores in the Entity field.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class RefreshEntityMessage : IMessage
    {
        public EntityVM Entity;

        public RefreshEntityMessage(EntityVM refreshEntity)
        {
            this.Entity = refreshEntity;
        }
    }
}
