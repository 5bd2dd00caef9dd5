/*
 * Message carrying an entity path and a new 3D orientation expressed as a quaternion rather than
 * as angles.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class RotateEntity3DMessage : IMessage
    {
        public string EntityPath;
        public Quaternion NewOrientation;

        public RotateEntity3DMessage(string entityPath, Quaternion newOrientation)
        {
            this.EntityPath = entityPath;
            this.NewOrientation = newOrientation;
        }
    }
}
