/*
 * Carries a new 3D camera field of view; UserPreferencesService sends it whenever Camera3dFOV is
 * assigned.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class CameraFOVMessage : IMessage
    {
        public float FieldOfView;

        public CameraFOVMessage(float fov)
        {
            this.FieldOfView = fov;
        }
    }
}
