using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Carries the file view model that became selected.
    /// </summary>
    public class SelectedFileMessage : IMessage
    {
        public IFileVM FileVM;

        public SelectedFileMessage(IFileVM fileVM)
        {
            this.FileVM = fileVM;
        }
    }
}
