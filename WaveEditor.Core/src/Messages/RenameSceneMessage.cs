/*
 * Message carrying a scene's old and new names as strings, old name first in the constructor.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RenameSceneMessage : IMessage
    {
        public string OldSceneName;

        public string NewSceneName;

        public RenameSceneMessage(string oldSceneName, string newSceneName)
        {
            this.OldSceneName = oldSceneName;
            this.NewSceneName = newSceneName;
        }
    }
}
