/*
 * Message naming one of seven camera kinds from the nested CameraType enum, with an optional
 * parent entity view model that stays null when omitted.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class CreateCameraMessage : IMessage
    {
        public CameraType Type;
        public EntityVM Parent;

        public CreateCameraMessage(CameraType cameraType, EntityVM parent = null)
        {
            this.Type = cameraType;
            this.Parent = parent;
        }

        /// <summary>
        /// Members named with 3D take values 0 to 4, and those named with 2D take 5 and 6.
        /// </summary>
        public enum CameraType
        {
            FixedCamera3D,
            ViewCamera3D,
            FreeCamera3D,
            ThirdCamera3D,
            PathCamera3D,
            FixedCamera2D,
            FreeCamera2D
        }
    }
}
