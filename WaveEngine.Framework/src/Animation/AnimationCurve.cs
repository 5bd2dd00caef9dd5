using System;
using System.IO;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Base abstract class for <see cref="AnimationCurve{T}"/>.
    /// </summary>
    public abstract class AnimationCurve
    {
        #region Constants
        /// <summary>
        /// Time key snap value
        /// </summary>
        protected const double TimeKeySnap = (double)0.001f;
        #endregion

        #region Fields
        /// <summary>
        /// Duration in seconds.
        /// </summary>
        public float Duration;
        #endregion

        #region Properties        
        /// <summary>
        /// Gets the default value of the animation curve.
        /// </summary>
        /// <value>The default value.</value>
        public abstract object DefaultValue { get; set; }

        /// <summary>
        /// Gets the evaluator for the T value.
        /// </summary>
        /// <value>The evaluator.</value>
        public abstract AnimationCurveEvaluator Evaluator { get; }

        /// <summary>
        /// Gets the type of the evaluated.
        /// </summary>
        /// <value>The type of the evaluated.</value>
        public abstract Type EvaluatedType { get; }
        #endregion

        #region Public Methods        
        /// <summary>
        /// Timeline ajust for motion blending.
        /// </summary>
        /// <param name="startTime">New start time in seconds.</param>
        /// <param name="endTime">New end time in seconds.</param>
        /// <returns>A new Animation curve cut.</returns>
        public abstract AnimationCurve SubChannel(float startTime, float endTime);

        /// <summary>
        /// Adds the specified reference value.
        /// </summary>
        /// <param name="refValue">The reference value.</param>
        public abstract void AddValue(ref object refValue);

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>A new clone</returns>
        public abstract AnimationCurve Clone();

        /// <summary>
        /// Gets the keys at <paramref name="time"/>.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="aKeyID">A key identifier.</param>
        /// <param name="bKeyID">The b key identifier.</param>
        /// <returns>A float[0-1] normalized value. (Usualy is the amount of the lerp.)</returns>
        public abstract float GetKeysAtTime(float time, out int aKeyID, out int bKeyID);

        /// <summary>
        /// Gets the value at <paramref name="time" />.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="result">The result.</param>
        public abstract void GetValue(float time, ref object result);

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public abstract void Write(BinaryWriter writer);

        /// <summary>
        /// Testings the framerate.
        /// </summary>
        /// <param name="framerate">The framerate.</param>
        /// <returns>The error.</returns>
        public abstract float TestFramerate(float framerate);
        #endregion      

        /// <summary>
        /// Value type to evaluate
        /// </summary>
        public enum AnimationEvaluatedType
        {
            /// <summary>
            /// float value
            /// </summary>
            Float,

            /// <summary>
            /// Fixed-sized float array (length will determined by <see cref="AnimationCurveFloatArray"/>)
            /// </summary>
            FloatArray,

            /// <summary>
            /// Vector2 value
            /// </summary>
            Vector2,

            /// <summary>
            /// Vector3 value
            /// </summary>
            Vector3,

            /// <summary>
            /// Vector4 value
            /// </summary>
            Vector4,

            /// <summary>
            /// Quaternion value
            /// </summary>
            Quaternion,
        }
    }
}
