/*
 * Messenger message carrying a scene name string, set by the constructor and still writable
 * through the public property.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class SceneChangedOutsiteMessage:IMessage
    {
        public string SceneName { get; set; }

        public SceneChangedOutsiteMessage(string sceneName)
        {
            SceneName = sceneName;
        }
    }
}
