using System.Collections.Generic;
using System.Linq;
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages.AssetViewer
{
    /// <summary>
    /// Message to change the selected sprite in the Sprite Sheet editor
    /// </summary>
    public class SpriteSelectedMessage : IMessage
    {
        /// <summary>
        /// the sprites selected to edit
        /// </summary>
        public List<string> SelectedSprites { get; set; }

        /// <summary>
        /// If the change is from the viewport
        /// </summary>
        public bool FromViewport { get; set; }
    }
}
