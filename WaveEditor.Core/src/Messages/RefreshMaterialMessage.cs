/*
 * Message carrying two strings, a material and an old path, stored in the same order the
 * constructor takes them.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RefreshMaterialMessage : IMessage
    {
        public string Material;

        public string OldPath;

        public RefreshMaterialMessage(string material, string oldPath)
        {
            this.Material = material;
            this.OldPath = oldPath;
        }
    }
}
