/*
 * Carries a new near plane distance, which UserPreferencesService sends only when the value does
 * not exceed the far plane.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class CameraNearPlaneMessage : IMessage
    {
        public float NearPlane;

        public CameraNearPlaneMessage(float nearPlane)
        {
            this.NearPlane = nearPlane;
        }
    }
}
