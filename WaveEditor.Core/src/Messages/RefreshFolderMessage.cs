/*
 * Message carrying one asset folder view model, set once by the constructor.
 */
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    using WaveEditor.Core.Services.Interfaces;

    public class RefreshFolderMessage : IMessage
    {
        public AssetFolderVM FolderVM;

        public RefreshFolderMessage(AssetFolderVM folderVM)
        {
            this.FolderVM = folderVM;
        }
    }
}
