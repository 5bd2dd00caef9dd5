/*
 * Message carrying a folder's old and new names as plain strings, taken in that order by the
 * constructor.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RenameFolderMessage : IMessage
    {
        public string OldFolderName;

        public string NewFolderName;

        public RenameFolderMessage(string oldFolderName, string newFolderName)
        {
            this.OldFolderName = oldFolderName;
            this.NewFolderName = newFolderName;
        }
    }
}
