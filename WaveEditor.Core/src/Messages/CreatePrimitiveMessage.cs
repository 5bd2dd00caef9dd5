/*
 * Message naming one of nine primitive shapes from the nested PrimitiveType enum, with an optional
 * parent entity view model.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreatePrimitiveMessage : IMessage
    {
        public PrimitiveType Primitive;

        public EntityVM Parent;

        public CreatePrimitiveMessage(PrimitiveType primitive, EntityVM parent = null)
        {
            this.Primitive = primitive;
            this.Parent = parent;
        }

        /// <summary>
        /// Members are in alphabetical order, so inserting a new one shifts the numeric value of
        /// every member after it.
        /// </summary>
        public enum PrimitiveType
        {
            Capsule,
            Cone,
            Cube,
            Cylinder,
            Plane,
            Pyramid,
            Sphere,
            Teapot,
            Torus
        }
    }
}
