/*
 * Message with no data; only its type is meaningful.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RefreshEntityDetailsPanelMessage : IMessage
    {
    }
}
