using System;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Base abstract class of every <see cref="AnimationCurve{T}"/>.
    /// Evaluates T when using integral type such as quaternion rotation.
    /// </summary>
    public abstract class AnimationCurveEvaluator
    {
        /// <summary>
        /// Gets the type of the evaluated.
        /// </summary>
        /// <value>The type of the evaluated.</value>
        public abstract Type EvaluatedType { get; }

        /// <summary>
        /// Adds <paramref name="a"/> to <paramref name="b"/> and returns the value within the output parameter.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="result">The result.</param>
        public abstract void Add(ref object a, ref object b, ref object result);

        /// <summary>
        /// Adds <paramref name="a"/> to <paramref name="b"/> * <paramref name="amount"/> and returns the value within the output parameter.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public abstract void Add(ref object a, ref object b, float amount, ref object result);

        /// <summary>
        /// Performs a linear interpolation with the specified values and proportion, and output the result into the
        /// output parameter.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public abstract void Lerp(ref object a, ref object b, float amount, ref object result);

        /// <summary>
        /// Inverses the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The inverse value.</returns>
        public abstract object InverseValue(object value);
    }
}
