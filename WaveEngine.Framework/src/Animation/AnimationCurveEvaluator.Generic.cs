using System.IO;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Base abstract class of every <see cref="AnimationCurve{T}"/>.
    /// Evaluates T.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public abstract class AnimationCurveEvaluator<T> : AnimationCurveEvaluator
    {
        /// <summary>
        /// Gets the type of the evaluated.
        /// </summary>
        /// <value>The type of the evaluated.</value>
        public override System.Type EvaluatedType
        {
            // This is the key the factory stores the evaluator under.
            get { return typeof(T); }
        }

        /// <summary>
        /// Adds the specified values.
        /// </summary>
        /// <param name="a">The first value.</param>
        /// <param name="b">The second value.</param>
        /// <param name="result">The result.</param>
        public abstract void Add(ref T a, ref T b, ref T result);

        /// <summary>
        /// Adds the specified values.
        /// </summary>
        /// <param name="a">The first value.</param>
        /// <param name="b">The second value.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public abstract void Add(ref T a, ref T b, float amount, ref T result);

        /// <summary>
        /// Lerps the specified values.
        /// </summary>
        /// <param name="a">The first value.</param>
        /// <param name="b">The second value.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public abstract void Lerp(ref T a, ref T b, float amount, ref T result);

        /// <summary>
        /// Inverses the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The inverse value</returns>
        public abstract T InverseValue(T value);

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="writer">The writer.</param>
        public abstract void WriteValue(ref T value, BinaryWriter writer);

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="value">The value.</param>
        public abstract void ReadValue(BinaryReader reader, out T value);
    }
}
