/*
 * Message carrying only a parent entity view model, optional and null by default.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateTriggerVolumeMessage : IMessage
    {
        public EntityVM Parent;

        public CreateTriggerVolumeMessage(EntityVM parent = null)
        {
            this.Parent = parent;
        }
    }
}
