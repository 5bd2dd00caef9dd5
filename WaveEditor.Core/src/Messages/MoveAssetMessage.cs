/*
 * Message naming an element by string id together with the destination folder view model held in
 * NewFolderVM.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class MoveAssetMessage : IMessage
    {
        public string ElementId;

        public AssetFolderVM NewFolderVM;

        public MoveAssetMessage(string elementId, AssetFolderVM newFolderVM)
        {
            this.ElementId = elementId;
            this.NewFolderVM = newFolderVM;
        }
    }
}
