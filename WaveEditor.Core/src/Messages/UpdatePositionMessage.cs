using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Has no payload; it only signals a position update.
    /// </summary>
    public class UpdatePositionMessage : IMessage
    {
    }
}
