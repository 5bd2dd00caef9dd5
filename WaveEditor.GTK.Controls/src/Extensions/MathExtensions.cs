/*
 * Generic clamp for any IComparable value.
 */
using System;

namespace WaveEditor.GTK.Controls.Extensions
{
    public static class MathExtensions
    {
        public static T Clamp<T>(
            this T value,
            T min,
            T max)
            where T : IComparable
        {
            // Max is applied before min, so when min exceeds max the result is min. Clamp(5, 0, 3)
            // gives 3.
            value = value.CompareTo(max) > 0 ? max : value;
            value = value.CompareTo(min) < 0 ? min : value;

            return value;
        }
    }
}
