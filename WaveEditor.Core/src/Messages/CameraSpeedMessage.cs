/*
 * Carries a new 3D camera speed; UserPreferencesService sends it whenever Camera3dSpeed is
 * assigned.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class CameraSpeedMessage : IMessage
    {
        public float Speed;

        public CameraSpeedMessage(float speed)
        {
            this.Speed = speed;
        }
    }
}
