using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Message with no fields, so only its type carries meaning.
    /// </summary>
    public class ImportAssetMessage : IMessage
    {
    }
}
