/*
 * Message carrying a material file path string, which the constructor stores unchanged.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class CreateMaterialFileMessage : IMessage
    {
        public string FilePath;

        public CreateMaterialFileMessage(string filePath)
        {
            this.FilePath = filePath;
        }
    }
}
