/*
 * Message naming a parent entity view model, a child to add under it, and an insertion index.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class AddChildEntityMessage : IMessage
    {
        public EntityVM Parent;
        public EntityVM Child;
        public int Index;

        /// <summary>
        /// Index defaults to -1 when the caller passes no position.
        /// </summary>
        public AddChildEntityMessage(EntityVM parent, EntityVM child, int index = -1)
        {
            this.Parent = parent;
            this.Child = child;
            this.Index = index;
        }
    }
}
