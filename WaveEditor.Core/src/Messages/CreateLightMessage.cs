/*
 * Message choosing a point, directional or spot light from the nested LightType enum, with an
 * optional parent entity view model that defaults to null.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateLightMessage : IMessage
    {
        public LightType Type;

        public EntityVM Parent;

        public CreateLightMessage(LightType type, EntityVM parent = null)
        {
            this.Type = type;
            this.Parent = parent;
        }

        public enum LightType
        {
            Point,
            Directional,
            Spot
        }
    }
}
