using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Has no payload; it only signals a rotation update.
    /// </summary>
    public class UpdateRotationMessage : IMessage
    {
    }
}
