using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An AnimationCurve which evaluates <see cref="Quaternion"/>.
    /// </summary>
    public class AnimationCurveQuaternion : AnimationCurve<Quaternion>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationCurveQuaternion" /> class.
        /// </summary>
        public AnimationCurveQuaternion()
        {
            // Identity is the rotation default, since default(Quaternion) is all zeros and would
            // be no valid rotation.
            defaultValue = Quaternion.Identity;
        }
    }
}
