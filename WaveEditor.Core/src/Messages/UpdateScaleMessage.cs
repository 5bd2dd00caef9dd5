using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Has no payload; it only signals a scale update.
    /// </summary>
    public class UpdateScaleMessage : IMessage
    {
    }
}
