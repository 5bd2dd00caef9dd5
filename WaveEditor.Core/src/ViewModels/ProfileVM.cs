/*
 * Read-only view of a build profile: it exposes the profile's name, target platform and the pixel
 * formats used for compressing textures with and without alpha, all read directly from the wrapped
 * ProfileModel.
 */
using WaveEditor.Core.Helpers;
using WaveEngine.Framework.Models;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;

namespace WaveEditor.Core.ViewModels
{
    public class ProfileVM : BaseVM<ProfileModel>
    {
        public string Name
        {
            get
            {
                return this.model.Name;
            }
        }

        public PlatformType Platform
        {
            get
            {
                return this.model.Platform;
            }
        }

        public PixelFormat AlphaCompressionFormat
        {
            get
            {
                return this.model.AlphaCompressionFormat;
            }
        }

        public PixelFormat NonAlphaCompressionFormat
        {
            get
            {
                return this.model.NonAlphaCompressionFormat;
            }
        }

        /// <summary>
        /// Holds no state of its own; every property reads the model passed in here.
        /// </summary>
        public ProfileVM(ProfileModel model)
            : base(model)
        {
        }
    }
}
