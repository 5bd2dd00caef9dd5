using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Message with no data; receiving this type is the whole signal.
    /// </summary>
    public class ExitMessage : IMessage
    {
    }
}
