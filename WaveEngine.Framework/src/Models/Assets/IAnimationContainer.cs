using System.Collections.Generic;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEngine.Framework.Models.Assets
{
    /// <summary>
    /// Implements the properties for a Animation Container
    /// </summary>
    public interface IAnimationContainer
    {
        /// <summary>
        /// The animation speed
        /// </summary>
        float FramesPerSecond { get; set; }

        /// <summary>
        /// The animation NumFrames
        /// </summary>
        int NumFrames { get; }

        /// <summary>
        /// The animation collection
        /// </summary>
        List<AnimationModel> Animations { get; set; }
    }
}
