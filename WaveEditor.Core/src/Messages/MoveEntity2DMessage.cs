/*
 * Message carrying an entity path string and a new 2D position vector, both set by the
 * constructor.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class MoveEntity2DMessage : IMessage
    {
        public string EntityPath;
        public Vector2 NewPosition;

        public MoveEntity2DMessage(string entityPath, Vector2 newPosition)
        {
            this.EntityPath = entityPath;
            this.NewPosition = newPosition;
        }
    }
}
