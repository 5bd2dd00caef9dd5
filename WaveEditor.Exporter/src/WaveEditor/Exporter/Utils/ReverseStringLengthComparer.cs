using System;
using System.Collections.Generic;

namespace WaveEditor.Exporter.Utils
{
    /// <summary>
    /// Orders by ascending length, with null and empty counting as length 0 and comparing equal.
    /// </summary>
    public class ReverseStringLengthComparer : IComparer<String>
    {
        public static ReverseStringLengthComparer Default = new ReverseStringLengthComparer();

        public int Compare(string left, string right)
        {
            // If left is empty and right is NOT ... then return right.Length
            // as it should return a NEGATIVE length.
            if (string.IsNullOrEmpty(left))
            {
                if (string.IsNullOrEmpty(right))
                {
                    // both are null or empty so return zero
                    return 0;
                }

                return -right.Length;
            }

            if (string.IsNullOrEmpty(right))
            {
                return left.Length;
            }

            return left.Length - right.Length;
        }
    }
}
