using System;
using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Evaluates <see cref="Quaternion"/> keyframes.
    /// </summary>
    public class AnimationCurveEvaluatorQuaternion : AnimationCurveEvaluator<Quaternion>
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
            // This is the Hamilton product b * a, so the name Add means composing two rotations,
            // and the order matters.
            Quaternion q1 = (Quaternion)a;
            Quaternion q2 = (Quaternion)b;
            Quaternion qr = new Quaternion
            {
                X = q2.X * q1.W + q2.W * q1.X + q2.Y * q1.Z - q2.Z * q1.Y,
                Y = q2.Y * q1.W + q2.W * q1.Y + q2.Z * q1.X - q2.X * q1.Z,
                Z = q2.Z * q1.W + q2.W * q1.Z + q2.X * q1.Y - q2.Y * q1.X,
                W = q2.W * q1.W - q2.X * q1.X - q2.Y * q1.Y - q2.Z * q1.Z,
            };

            r = qr;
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
            Quaternion q1 = (Quaternion)a;
            object identity = new Quaternion { W = 1f };
            object scaled = null;
            this.Lerp(ref identity, ref b, amount, ref scaled);
            Quaternion q2 = (Quaternion)scaled;
            Quaternion qr = new Quaternion
            {
                X = q2.X * q1.W + q2.W * q1.X + q2.Y * q1.Z - q2.Z * q1.Y,
                Y = q2.Y * q1.W + q2.W * q1.Y + q2.Z * q1.X - q2.X * q1.Z,
                Z = q2.Z * q1.W + q2.W * q1.Z + q2.X * q1.Y - q2.Y * q1.X,
                W = q2.W * q1.W - q2.X * q1.X - q2.Y * q1.Y - q2.Z * q1.Z,
            };
            r = qr;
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
            Quaternion q1 = (Quaternion)a;
            Quaternion q2 = (Quaternion)b;
            float dot = (q1.X * q2.X) + (q1.Y * q2.Y) + (q1.Z * q2.Z) + (q1.W * q2.W);

            float weight1, weight2;

            // A dot beyond ±1 (from inputs that are not unit quaternions or from rounding) would
            // make Acos return NaN, and a dot of exactly 1 gives a zero sine, so plain linear
            // weights are used.
            if (Math.Abs(dot) > 1.0f || dot == 1.0f)
            {
                weight1 = 1f - amount;
                weight2 = amount;
            }
            else if (dot < 0f)
            {
                q2 = new Quaternion
                {
                    X = -q2.X,
                    Y = -q2.Y,
                    Z = -q2.Z,
                    W = -q2.W
                };
                weight1 = 1f - amount;
                weight2 = amount;
            }
            else
            {
                // This is slerp: theta is the angle between the two, and sin(theta) in the
                // denominator is nonzero here because dot is below 1.
                double theta = Math.Acos((double)dot);
                double invRoot = 1.0 / Math.Sin(theta);
                // With theta = 90 degrees and amount 0.5 both weights are sin(45 degrees) / 1,
                // about 0.707.
                weight1 = (float)(Math.Sin(((1.0 - amount) * theta)) * invRoot);
                weight2 = (float)(Math.Sin((amount * theta)) * invRoot);
            }

            Quaternion qr = new Quaternion
            {
                X = (weight1 * q1.X) + (weight2 * q2.X),
                Y = (weight1 * q1.Y) + (weight2 * q2.Y),
                Z = (weight1 * q1.Z) + (weight2 * q2.Z),
                W = (weight1 * q1.W) + (weight2 * q2.W),
            };
            r = qr;
        }

        /// <summary>
        /// Inverses the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The inverse value.</returns>
        public override object InverseValue(object value)
        {
            // The multiplicative inverse undoes the rotation that Add composes.
            return ((Quaternion)value).Inverse();
        }
        #endregion

        #region Implementation of AnimationCurveEvaluator<Quaternion>

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref Quaternion value1, ref Quaternion value2, ref Quaternion result)
        {
            // b * a is computed from the inputs before any field is written, but result aliasing
            // value1 changes value1.W before later lines read it.
            result.X = value2.X * value1.W + value2.W * value1.X + value2.Y * value1.Z - value2.Z * value1.Y;
            result.Y = value2.Y * value1.W + value2.W * value1.Y + value2.Z * value1.X - value2.X * value1.Z;
            result.Z = value2.Z * value1.W + value2.W * value1.Z + value2.X * value1.Y - value2.Y * value1.X;
            result.W = value2.W * value1.W - value2.X * value1.X - value2.Y * value1.Y - value2.Z * value1.Z;
        }

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref Quaternion value1, ref Quaternion value2, float amount, ref Quaternion result)
        {
            Quaternion identity = new Quaternion { W = 1f };
            Quaternion target = value2;
            Quaternion scaled = new Quaternion();
            this.Lerp(ref identity, ref target, amount, ref scaled);
            result.X = scaled.X * value1.W + scaled.W * value1.X + scaled.Y * value1.Z - scaled.Z * value1.Y;
            result.Y = scaled.Y * value1.W + scaled.W * value1.Y + scaled.Z * value1.X - scaled.X * value1.Z;
            result.Z = scaled.Z * value1.W + scaled.W * value1.Z + scaled.X * value1.Y - scaled.Y * value1.X;
            result.W = scaled.W * value1.W - scaled.X * value1.X - scaled.Y * value1.Y - scaled.Z * value1.Z;
        }

        /// <summary>Lerps the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Lerp(ref Quaternion value1, ref Quaternion value2, float amount, ref Quaternion result)
        {
            float dot = (value1.X * value2.X) + (value1.Y * value2.Y) + (value1.Z * value2.Z) + (value1.W * value2.W);

            float weight1, weight2;

            if (Math.Abs(dot) > 1.0f || dot == 1.0f)
            {
                weight1 = 1f - amount;
                weight2 = amount;
            }
            else if (dot < 0f)
            {
                // value2 is a ref, so this negation also changes the caller's keyframe value in
                // place.
                value2.X = -value2.X;
                value2.Y = -value2.Y;
                value2.Z = -value2.Z;
                value2.W = -value2.W;
                weight1 = 1f - amount;
                weight2 = amount;
            }
            else
            {
                double theta = Math.Acos((double)dot);
                double invRoot = 1.0 / Math.Sin(theta);
                weight1 = (float)(Math.Sin(((1.0 - amount) * theta)) * invRoot);
                weight2 = (float)(Math.Sin((amount * theta)) * invRoot);
            }

            result.X = (weight1 * value1.X) + (weight2 * value2.X);
            result.Y = (weight1 * value1.Y) + (weight2 * value2.Y);
            result.Z = (weight1 * value1.Z) + (weight2 * value2.Z);
            result.W = (weight1 * value1.W) + (weight2 * value2.W);
        }

        /// <summary>Inverses the value.</summary>
        /// <param name="v">The v.</param>
        /// <returns>The inverse value</returns>
        public override Quaternion InverseValue(Quaternion v)
        {
            // This matches the object overload: the multiplicative inverse undoes the rotation
            // that Add composes.
            return Quaternion.Inverse(v);
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="writer">The writer.</param>
        public override void WriteValue(ref Quaternion value, BinaryWriter writer)
        {
            writer.Write(value);
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="value">The value.</param>
        public override void ReadValue(BinaryReader reader, out Quaternion value)
        {
            reader.ReadQuaternion(out value);
        }

        #endregion
    }
}
