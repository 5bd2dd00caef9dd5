using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Evaluates <see cref="Vector4"/> keyframes.
    /// </summary>
    public class AnimationCurveEvaluatorVector4 : AnimationCurveEvaluator<Vector4>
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
            // Both operands must be boxed Vector4 values, otherwise the unboxing cast throws.
            Vector4 va = (Vector4)a;
            Vector4 vb = (Vector4)b;
            Vector4 vr = new Vector4
            {
                X = va.X + vb.X,
                Y = va.Y + vb.Y,
                Z = va.Z + vb.Z,
                W = va.W + vb.W
            };
            // A new boxed Vector4 replaces r; nothing is written into its previous value.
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
            // Only b is scaled by amount; amount 0 returns a unchanged.
            Vector4 va = (Vector4)a;
            Vector4 vb = (Vector4)b;
            Vector4 vr = new Vector4
            {
                X = va.X + (vb.X * amount),
                Y = va.Y + (vb.Y * amount),
                Z = va.Z + (vb.Z * amount),
                W = va.W + (vb.W * amount)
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
            // Amount is not clamped, so values outside 0..1 extrapolate.
            Vector4 va = (Vector4)a;
            Vector4 vb = (Vector4)b;
            Vector4 vr = new Vector4()
            {
                X = va.X + ((vb.X - va.X) * amount),
                Y = va.Y + ((vb.Y - va.Y) * amount),
                Z = va.Z + ((vb.Z - va.Z) * amount),
                W = va.W + ((vb.W - va.W) * amount)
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
            // The result is the additive inverse, so adding it to the original gives zero.
            return -(Vector4)value;
        }
        #endregion

        #region Implementation of AnimationCurveEvaluator<Vector4>

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref Vector4 value1, ref Vector4 value2, ref Vector4 result)
        {
            // Field-wise writes let result alias either input.
            result.X = value1.X + value2.X;
            result.Y = value1.Y + value2.Y;
            result.Z = value1.Z + value2.Z;
            result.W = value1.W + value2.W;
        }

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref Vector4 value1, ref Vector4 value2, float amount, ref Vector4 result)
        {
            result.X = value1.X + (value2.X * amount);
            result.Y = value1.Y + (value2.Y * amount);
            result.Z = value1.Z + (value2.Z * amount);
            result.W = value1.W + (value2.W * amount);
        }

        /// <summary>Lerps the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Lerp(ref Vector4 value1, ref Vector4 value2, float amount, ref Vector4 result)
        {
            // With value1 = (0, 0, 0, 0), value2 = (4, 8, 12, 16) and amount 0.5 the result is (2,
            // 4, 6, 8).
            result.X = value1.X + ((value2.X - value1.X) * amount);
            result.Y = value1.Y + ((value2.Y - value1.Y) * amount);
            result.Z = value1.Z + ((value2.Z - value1.Z) * amount);
            result.W = value1.W + ((value2.W - value1.W) * amount);
        }

        /// <summary>
        /// Inverses the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The inverse value</returns>
        public override Vector4 InverseValue(Vector4 value)
        {
            return -value;
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="writer">The writer.</param>
        public override void WriteValue(ref Vector4 value, BinaryWriter writer)
        {
            // This must mirror ReadVector4 so that saved curves reload unchanged.
            writer.Write(value);
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="value">The value.</param>
        public override void ReadValue(BinaryReader reader, out Vector4 value)
        {
            reader.ReadVector4(out value);
        }

        #endregion
    }
}
