/*
 * Message carrying a new 2D pivot position for an entity identified by name, whereas the move
 * messages identify entities by path.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class PivotEntity2DMessage : IMessage
    {
        public string EntityName;
        public Vector2 NewPivotPosition;

        public PivotEntity2DMessage(string entityName, Vector2 newPivotPosition)
        {
            this.EntityName = entityName;
            this.NewPivotPosition = newPivotPosition;
        }
    }
}
