/*
 * Message carrying only an optional parent entity view model, which stays null when none is
 * passed.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class Create3DSoundMessage : IMessage
    {
        public EntityVM Parent;

        public Create3DSoundMessage(EntityVM parent = null)
        {
            this.Parent = parent;
        }
    }
}
