/*
 * Message carrying only an optional parent entity view model; passing nothing leaves Parent null.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateSpriteMessage : IMessage
    {
        public EntityVM Parent;

        public CreateSpriteMessage(EntityVM parent = null)
        {
            this.Parent = parent;
        }
    }
}
