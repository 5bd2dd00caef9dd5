using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Evaluates <see cref="Vector2"/> keyframes.
    /// </summary>
    public class AnimationCurveEvaluatorVector2 : AnimationCurveEvaluator<Vector2>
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
            // Both operands must be boxed Vector2 values; any other runtime type makes the
            // unboxing cast throw InvalidCastException.
            Vector2 va = (Vector2)a;
            Vector2 vb = (Vector2)b;
            Vector2 vr = new Vector2
            {
                X = va.X + vb.X,
                Y = va.Y + vb.Y,
            };
            // The result is a freshly boxed Vector2, so whatever r held before is replaced rather
            // than written into.
            r = vr;
        }

        /// <summary>
        /// Adds <paramref name="a"/> to <paramref name="b"/> * <paramref name="amount"/> and returns the value within the output parameter.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="r">The result.</param>
        public override void Add(ref object a, ref object b, float amount, ref object r)
        {
            // Only b is scaled: with a = (1, 2), b = (4, 6) and amount 0.5 the result is (3, 5).
            Vector2 va = (Vector2)a;
            Vector2 vb = (Vector2)b;
            Vector2 vr = new Vector2
            {
                X = va.X + (vb.X * amount),
                Y = va.Y + (vb.Y * amount),
            };
            r = vr;
        }

        /// <summary>
        /// Performs a linear interpolation with the specified values and proportion, and output the result into the
        /// output parameter.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="r">The result.</param>
        public override void Lerp(ref object a, ref object b, float amount, ref object r)
        {
            // Amount is not clamped, so values outside 0..1 extrapolate past a or b; with a = (0,
            // 0), b = (10, 20) and amount 0.25 the result is (2.5, 5).
            Vector2 va = (Vector2)a;
            Vector2 vb = (Vector2)b;
            Vector2 vr = new Vector2
            {
                X = va.X + ((vb.X - va.X) * amount),
                Y = va.Y + ((vb.Y - va.Y) * amount),
            };
            r = vr;
        }

        /// <summary>
        /// Inverses the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The inverse value.</returns>
        public override object InverseValue(object value)
        {
            // Negation makes the inverse the additive one, so Add(a, InverseValue(a)) gives zero.
            return -(Vector2)value;
        }
        #endregion

        #region Implementation of AnimationCurveEvaluator<Vector2>

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref Vector2 value1, ref Vector2 value2, ref Vector2 result)
        {
            // The sum is written field by field into result, so result may alias value1 or value2
            // without changing the outcome.
            result.X = value1.X + value2.X;
            result.Y = value1.Y + value2.Y;
        }

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref Vector2 value1, ref Vector2 value2, float amount, ref Vector2 result)
        {
            result.X = value1.X + (value2.X * amount);
            result.Y = value1.Y + (value2.Y * amount);
        }

        /// <summary>Lerps the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Lerp(ref Vector2 value1, ref Vector2 value2, float amount, ref Vector2 result)
        {
            // Each component reads value1 before writing result, so result may alias value1.
            result.X = value1.X + ((value2.X - value1.X) * amount);
            result.Y = value1.Y + ((value2.Y - value1.Y) * amount);
        }

        /// <summary>Inverses the value.</summary>
        /// <param name="value">The value.</param>
        /// <returns>The inverse value</returns>
        public override Vector2 InverseValue(Vector2 value)
        {
            return -value;
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="writer">The writer.</param>
        public override void WriteValue(ref Vector2 value, BinaryWriter writer)
        {
            // This must stay in step with ReadVector2 below, because curves are saved and loaded
            // with this pair.
            writer.Write(value);
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="value">The value.</param>
        public override void ReadValue(BinaryReader reader, out Vector2 value)
        {
            reader.ReadVector2(out value);
        }

        #endregion
    }
}
