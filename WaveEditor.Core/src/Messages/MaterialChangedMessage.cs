/*
 * Message pairing an engine Material with a string id; the constructor takes the material first
 * and the id second.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Core.Messages
{
    public class MaterialChangedMessage : IMessage
    {
        public string Id;

        public Material NewMaterial;

        public MaterialChangedMessage(Material material, string id)
        {
            this.NewMaterial = material;
            this.Id = id;
        }
    }
}
