/*
 * Messenger message carrying a list of render layer descriptions; the list reference is stored as
 * passed, so sender and receivers share one list, and only the constructor can set it.
 */
using System.Collections.Generic;
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Common.Graphics;

namespace WaveEditor.Core.Messages
{
    public class RefreshRenderLayersMessage : IMessage
    {
        public List<RenderLayerDescription> RenderLayers { get; private set; }

        public RefreshRenderLayersMessage(List<RenderLayerDescription> renderLayers)
        {
            this.RenderLayers = renderLayers;
        }
    }
}
