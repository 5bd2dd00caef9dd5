/*
 * Message choosing 2D or 3D particles through the nested Types enum, plus an optional parent
 * entity view model that is null when omitted.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateParticleMessage : IMessage
    {
        public Types Type;

        public EntityVM Parent;

        public CreateParticleMessage(Types type, EntityVM parent = null)
        {
            this.Type = type;
            this.Parent = parent;
        }

        public enum Types
        {
            Particle2D,
            Particle3D
        }
    }
}
