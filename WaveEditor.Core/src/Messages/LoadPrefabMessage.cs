/*
 * Message pairing a prefab view model with a 2D mouse position, both kept as passed to the
 * constructor.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class LoadPrefabMessage : IMessage
    {
        public PrefabVM Prefab;
        public Vector2 MousePosition;

        public LoadPrefabMessage(PrefabVM prefab, Vector2 mousePosition)
        {
            this.Prefab = prefab;
            this.MousePosition = mousePosition;
        }
    }
}
