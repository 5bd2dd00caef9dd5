/*
 * Message holding just an optional parent entity view model, null unless the caller supplies one.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateText2DMessage : IMessage
    {
        public EntityVM Parent;

        public CreateText2DMessage(EntityVM parent = null)
        {
            this.Parent = parent;
        }
    }
}
