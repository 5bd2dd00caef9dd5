/*
 * Message carrying the view model of a newly added asset folder in its single public field.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class AddFolderMessage : IMessage
    {
        public AssetFolderVM NewFolderVM;

        public AddFolderMessage(AssetFolderVM folderVM)
        {
            this.NewFolderVM = folderVM;
        }
    }
}
