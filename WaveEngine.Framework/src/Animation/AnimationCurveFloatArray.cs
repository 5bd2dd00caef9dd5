namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An AnimationCurve which evaluates a fixed-sized <see cref="float"/> array.
    /// </summary>
    public class AnimationCurveFloatArray : AnimationCurve<float[]>
    {
        /// <summary>
        /// Gets an array size.
        /// </summary>
        /// <value><see cref="int"/>. An array size</value>
        public int ArraySize { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationCurveFloatArray" /> class.
        /// </summary>
        /// <param name="arraySize">Size of the array.</param>
        public AnimationCurveFloatArray(int arraySize)
        {
            // ArraySize is set only here and fixes the element count expected for every keyframe
            // value.
            this.ArraySize = arraySize;
            // The default value is a zero-filled array of ArraySize, not null, so evaluators never
            // receive a null default.
            this.defaultValue = new float[arraySize];
        }
    }
}
