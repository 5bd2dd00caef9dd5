/*
 * Message carrying an entity path string and a new 3D position vector, both set by the
 * constructor.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class MoveEntity3DMessage : IMessage
    {
        public string EntityPath;
        public Vector3 NewPosition;

        public MoveEntity3DMessage(string entityPath, Vector3 newPosition)
        {
            this.EntityPath = entityPath;
            this.NewPosition = newPosition;
        }
    }
}
