/*
 * Message carrying an entity path and a new 2D rotation as a single float.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RotateEntity2DMessage : IMessage
    {
        public string EntityPath;
        public float NewRotation;

        public RotateEntity2DMessage(string entityPath, float newRotation)
        {
            this.EntityPath = entityPath;
            this.NewRotation = newRotation;
        }
    }
}
