using System.IO;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Evaluates <see cref="float"/> keyframes.
    /// </summary>
    public class AnimationCurveEvaluatorFloat : AnimationCurveEvaluator<float>
    {
        #region Implementation of AnimationCurveEvaluator

        /// <summary>
        /// Adds <paramref name="a"/> to <paramref name="b"/> and returns the value within the output parameter.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="r">The result.</param>
        public override void Add(ref object a, ref object b, ref object r)
        {
            // Both operands must be boxed floats; the result is a freshly boxed float.
            r = (float)a + (float)b;
        }

        /// <summary>
        /// Adds <paramref name="b"/>, scaled by <paramref name="amount"/>, to <paramref name="a"/>.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="r">The result.</param>
        public override void Add(ref object a, ref object b, float amount, ref object r)
        {
            r = (float)a + ((float)b * amount);
        }

        /// <summary>
        /// Interpolates linearly from <paramref name="a"/> to <paramref name="b"/>.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="amount">The amount; not clamped.</param>
        /// <param name="r">The result.</param>
        public override void Lerp(ref object a, ref object b, float amount, ref object r)
        {
            float va = (float)a;
            r = va + (((float)b - va) * amount);
        }

        /// <summary>Inverses the value.</summary>
        /// <param name="value">The value.</param>
        /// <returns>The additive inverse.</returns>
        public override object InverseValue(object value)
        {
            return -(float)value;
        }
        #endregion

        #region Implementation of AnimationCurveEvaluator<float>

        /// <summary>
        /// Adds two values.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref float value1, ref float value2, ref float result)
        {
            result = value1 + value2;
        }

        /// <summary>
        /// Adds <paramref name="value2"/>, scaled by <paramref name="amount"/>, to <paramref name="value1"/>.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref float value1, ref float value2, float amount, ref float result)
        {
            result = value1 + (value2 * amount);
        }

        /// <summary>
        /// Interpolates linearly from <paramref name="value1"/> to <paramref name="value2"/>.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount; not clamped.</param>
        /// <param name="result">The result.</param>
        public override void Lerp(ref float value1, ref float value2, float amount, ref float result)
        {
            result = value1 + ((value2 - value1) * amount);
        }

        /// <summary>Inverses the value.</summary>
        /// <param name="value">The value.</param>
        /// <returns>The additive inverse.</returns>
        public override float InverseValue(float value)
        {
            return -value;
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="writer">The writer.</param>
        public override void WriteValue(ref float value, BinaryWriter writer)
        {
            writer.Write(value);
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="value">The value.</param>
        public override void ReadValue(BinaryReader reader, out float value)
        {
            value = reader.ReadSingle();
        }

        #endregion
    }
}
