/*
 * Message carrying the name of a removed folder as a plain string rather than a folder view model.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class DeleteFolderMessage : IMessage
    {
        public string RemovedFolderName;

        public DeleteFolderMessage(string removedFolderName)
        {
            this.RemovedFolderName = removedFolderName;
        }
    }
}
