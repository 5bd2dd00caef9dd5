using System;
using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// One animation of a skeleton: its duration, the bone transforms of each of its tracks and
    /// the bounds it covers.
    /// </summary>
    public class AnimationSequence
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationSequence"/> class.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <param name="tracks">The bone transforms of each track.</param>
        /// <param name="boundingBox">The bounding box of the animation.</param>
        public AnimationSequence(TimeSpan duration, List<Matrix[]> tracks, BoundingBox boundingBox)
        {
            this.Duration = duration;
            this.Tracks = tracks;
            this.BoundingBox = boundingBox;
        }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Gets the bone transforms of each track, indexed by bone.
        /// </summary>
        public List<Matrix[]> Tracks { get; private set; }

        /// <summary>
        /// Gets the bounding box of the animation.
        /// </summary>
        public BoundingBox BoundingBox { get; private set; }
    }
}
