/*
 * Message that carries a sprite sheet animation together with a name.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;

namespace WaveEditor.GTKUtils.Messages
{
    public class Animation2DMessage : IMessage
    {
        public SpriteSheetAnimation Animation { get; set; }

        public string Name { get; set; }
    }
}
