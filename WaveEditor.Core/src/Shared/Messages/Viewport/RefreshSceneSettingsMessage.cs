/*
 * Messenger message built from a SceneSettings object, which the constructor keeps in a private
 * field.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Shared.Messages.Viewport
{
    public class RefreshSceneSettingsMessage:IMessage
    {
        private SceneSettings sceneSettings;
        public RefreshSceneSettingsMessage(SceneSettings settings)
        {
            this.sceneSettings = settings;
        }
    }
}
