/*
 * Message choosing a 2D or 3D empty entity through the nested Types enum, plus an optional parent
 * view model that defaults to null.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateEmptyEntityMessage : IMessage
    {
        public Types Type;

        public EntityVM Parent;

        public CreateEmptyEntityMessage(Types type, EntityVM parent = null)
        {
            this.Type = type;
            this.Parent = parent;
        }

        public enum Types
        {
            Empty2D,
            Empty3D
        }
    }
}
