using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Texture that shows the current frame of a video; the video player owns it.
    /// </summary>
    public class VideoTexture : Texture
    {
        /// <summary>
        /// Releases the texture; the video player releases the native frame texture itself.
        /// </summary>
        public override void Unload()
        {
        }

        /// <summary>
        /// The frames of a video cannot be read back.
        /// </summary>
        /// <returns>Nothing, it always throws.</returns>
        public override Color[] GetData()
        {
            throw new NotSupportedException();
        }
    }
}
