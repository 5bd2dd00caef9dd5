/*
 * Message carrying an entity path string and a new 2D scale vector, both set by the constructor.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class ScaleEntity2DMessage : IMessage
    {
        public string EntityPath;
        public Vector2 NewScale;

        public ScaleEntity2DMessage(string entityPath, Vector2 newScale)
        {
            this.EntityPath = entityPath;
            this.NewScale = newScale;
        }
    }
}
