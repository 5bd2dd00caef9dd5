/*
 * Message carrying one flag, ForceRefresh, which the constructor sets.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RefreshAssetProjectMessage : IMessage
    {
        public bool ForceRefresh;

        public RefreshAssetProjectMessage(bool forceRefresh)
        {
            this.ForceRefresh = forceRefresh;
        }
    }
}
