/*
 * Messenger message with no payload; receivers act on its type alone.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RefreshRecentProjectsMessage : IMessage
    {
        public RefreshRecentProjectsMessage()
        {
        }
    }
}
