using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Evaluates <see cref="Vector3"/> keyframes.
    /// </summary>
    public class AnimationCurveEvaluatorVector3 : AnimationCurveEvaluator<Vector3>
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
            // Both operands must be boxed Vector3 values, otherwise the unboxing cast throws.
            Vector3 va = (Vector3)a;
            Vector3 vb = (Vector3)b;
            Vector3 vr = new Vector3
            {
                X = va.X + vb.X,
                Y = va.Y + vb.Y,
                Z = va.Z + vb.Z
            };
            // A new boxed Vector3 replaces r.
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
            // Only b is scaled; with a = (1, 1, 1), b = (2, 4, 6) and amount 0.5 the result is (2,
            // 3, 4).
            Vector3 va = (Vector3)a;
            Vector3 vb = (Vector3)b;
            Vector3 vr = new Vector3
            {
                X = va.X + (vb.X * amount),
                Y = va.Y + (vb.Y * amount),
                Z = va.Z + (vb.Z * amount)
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
            // Amount is not clamped, so values outside 0..1 extrapolate along the line through a
            // and b.
            Vector3 va = (Vector3)a;
            Vector3 vb = (Vector3)b;
            Vector3 vr = new Vector3()
            {
                X = va.X + ((vb.X - va.X) * amount),
                Y = va.Y + ((vb.Y - va.Y) * amount),
                Z = va.Z + ((vb.Z - va.Z) * amount)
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
            // The result is the additive inverse of the boxed value.
            return -(Vector3)value;
        }
        #endregion

        #region Implementation of AnimationCurveEvaluator<Vector3>

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref Vector3 value1, ref Vector3 value2, ref Vector3 result)
        {
            // Field-wise writes let result alias either input.
            result.X = value1.X + value2.X;
            result.Y = value1.Y + value2.Y;
            result.Z = value1.Z + value2.Z;
        }

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref Vector3 value1, ref Vector3 value2, float amount, ref Vector3 result)
        {
            result.X = value1.X + (value2.X * amount);
            result.Y = value1.Y + (value2.Y * amount);
            result.Z = value1.Z + (value2.Z * amount);
        }

        /// <summary>Lerps the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Lerp(ref Vector3 value1, ref Vector3 value2, float amount, ref Vector3 result)
        {
            // Each component reads value1 before writing it, so result may alias value1.
            result.X = value1.X + ((value2.X - value1.X) * amount);
            result.Y = value1.Y + ((value2.Y - value1.Y) * amount);
            result.Z = value1.Z + ((value2.Z - value1.Z) * amount);
        }

        /// <summary>Inverses the value.</summary>
        /// <param name="value">The value.</param>
        /// <returns>The inverse value</returns>
        public override Vector3 InverseValue(Vector3 value)
        {
            return -value;
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="writer">The writer.</param>
        public override void WriteValue(ref Vector3 value, BinaryWriter writer)
        {
            // This must mirror ReadVector3 so that saved curves reload unchanged.
            writer.Write(value);
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="value">The value.</param>
        public override void ReadValue(BinaryReader reader, out Vector3 value)
        {
            reader.ReadVector3(out value);
        }

        #endregion
    }
}
