/*
 * Message pairing a material view model with a 2D mouse position, both stored by the constructor
 * exactly as passed.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class LoadMaterialMessage : IMessage
    {
        public MaterialVM Material;
        public Vector2 MousePosition;

        public LoadMaterialMessage(MaterialVM material, Vector2 mousePosition)
        {
            this.Material = material;
            this.MousePosition = mousePosition;
        }
    }
}
