/*
 * Message with a single optional parent entity view model, which the default argument sets to
 * null.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateText3DMessage : IMessage
    {
        public EntityVM Parent;

        public CreateText3DMessage(EntityVM parent = null)
        {
            this.Parent = parent;
        }
    }
}
