using System.IO;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Evaluates <see cref="float"/> keyframes.
    /// </summary>
    public class AnimationCurveEvaluatorFloatArray : AnimationCurveEvaluator<float[]>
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
            // Both inputs must be float[]; the loop length comes from a, so b shorter than a
            // throws IndexOutOfRangeException, and extra elements of b are ignored.
            float[] va = (float[])a;
            float[] vb = (float[])b;
            float[] vr = (float[])r;
            // An existing result array is reused to avoid allocating each call; it must be at
            // least as long as a.
            if (vr == null)
            {
                // A null result gets a fresh array of a's length; r is then set to it so the
                // caller receives it.
                vr = new float[va.Length];
            }

            for (int i = 0; i < va.Length; i++)
            {
                vr[i] = va[i] + vb[i];
            }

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
            float[] va = (float[])a;
            float[] vb = (float[])b;
            // A reused result may be the same array as a, because each element is read before it
            // is written.
            float[] vr = (float[])r;
            if (vr == null)
            {
                vr = new float[va.Length];
            }

            for (int i = 0; i < va.Length; i++)
            {
                // With a = [1, 2], b = [4, 6] and amount 0.5 the result is [3, 5].
                vr[i] = va[i] + (vb[i] * amount);
            }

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
            float[] va = (float[])a;
            float[] vb = (float[])b;
            float[] vr = (float[])r;
            if (vr == null)
            {
                vr = new float[va.Length];
            }

            float tmp;
            for (int i = 0; i < va.Length; i++)
            {
                // Caching a[i] keeps the result correct when r and a are the same array.
                tmp = va[i];
                vr[i] = tmp + ((vb[i] - tmp) * amount);
            }

            r = vr;
        }

        /// <summary>
        /// Inverses the value.
        /// </summary>
        /// <param name="v">The value.</param>
        /// <returns>The inverse value.</returns>
        public override object InverseValue(object v)
        {
            float[] va = (float[])v;
            // A new array is always returned, so the input is never modified.
            float[] vr = new float[va.Length];
            for (int i = 0; i < va.Length; i++)
            {
                vr[i] = -va[i];
            }

            return vr;
        }
        #endregion

        #region Implementation of AnimationCurveEvaluator<float[]>

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref float[] value1, ref float[] value2, ref float[] result)
        {
            // A null result is replaced by a new array of value1's length, and the ref parameter
            // hands it back.
            result = result ?? new float[value1.Length];
            for (int i = 0; i < value1.Length; i++)
            {
                result[i] = value1[i] + value2[i];
            }
        }

        /// <summary>Adds the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Add(ref float[] value1, ref float[] value2, float amount, ref float[] result)
        {
            result = result ?? new float[value1.Length];
            for (int i = 0; i < value1.Length; i++)
            {
                result[i] = value1[i] + (value2[i] * amount);
            }
        }

        /// <summary>Lerps the specified value1.</summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public override void Lerp(ref float[] value1, ref float[] value2, float amount, ref float[] result)
        {
            result = result ?? new float[value1.Length];
            float tmp;
            for (int i = 0; i < value1.Length; i++)
            {
                // Reading value1[i] once keeps in-place use valid when result is value1.
                tmp = value1[i];
                result[i] = tmp + ((value2[i] - tmp) * amount);
            }
        }

        /// <summary>Inverses the value.</summary>
        /// <param name="value">The value.</param>
        /// <returns>The inverse value</returns>
        public override float[] InverseValue(float[] value)
        {
            float[] result = new float[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                result[i] = -value[i];
            }

            return result;
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="writer">The writer.</param>
        public override void WriteValue(ref float[] value, BinaryWriter writer)
        {
            // The length prefix lets ReadValue size the array; the format is an Int32 count
            // followed by that many Singles.
            writer.Write(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="value">The value.</param>
        public override void ReadValue(BinaryReader reader, out float[] value)
        {
            // The stored count is trusted as is: a negative count makes the allocation throw, and
            // a short stream makes ReadSingle throw EndOfStreamException.
            int length = reader.ReadInt32();
            value = new float[length];
            for (int i = 0; i < length; i++)
            {
                value[i] = reader.ReadSingle();
            }
        }
        #endregion
    }
}
