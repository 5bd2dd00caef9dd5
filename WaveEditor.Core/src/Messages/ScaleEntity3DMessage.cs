/*
 * Message carrying an entity path string and a new 3D scale vector, both set by the constructor.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class ScaleEntity3DMessage : IMessage
    {
        public string EntityPath;
        public Vector3 NewScale;

        public ScaleEntity3DMessage(string entityPath, Vector3 newScale)
        {
            this.EntityPath = entityPath;
            this.NewScale = newScale;
        }
    }
}
