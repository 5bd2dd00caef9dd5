/*
 * Message naming one of five basic model shapes from the nested ModelTypes enum, set through its
 * constructor.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class ModelTypeMessage : IMessage
    {
        public ModelTypes ModelType;
        public ModelTypeMessage(ModelTypes type)
        {
            this.ModelType = type;
        }

        public enum ModelTypes
        {
            Sphere,
            Cube,
            Cylinder,
            Torus,
            Plane,
        }
    }
}
