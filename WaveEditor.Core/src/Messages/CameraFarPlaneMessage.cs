/*
 * Carries a new far plane distance, which UserPreferencesService sends only after the value passes
 * its near plane check.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class CameraFarPlaneMessage : IMessage
    {
        public float FarPlane;

        public CameraFarPlaneMessage(float farPlane)
        {
            this.FarPlane = farPlane;
        }
    }
}
