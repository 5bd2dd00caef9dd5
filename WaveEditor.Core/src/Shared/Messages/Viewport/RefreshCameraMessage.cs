/*
 * Messenger message that hands receivers the 3D and 2D camera entities together, so one send
 * refreshes both references; neither argument is checked for null.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework;

namespace WaveEditor.Core.Shared.Messages.Viewport
{
    public class RefreshCameraMessage:IMessage
    {
        public Entity Camera3d;
        public Entity Camera2d;
        public RefreshCameraMessage(Entity camera3d, Entity camera2d)
        {
            this.Camera2d = camera2d;
            this.Camera3d = camera3d;
        }
    }
}
