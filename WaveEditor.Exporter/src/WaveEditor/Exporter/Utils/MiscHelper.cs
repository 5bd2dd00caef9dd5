/*
 * Small helpers for exporters that recognise image files by extension and round sizes up to a
 * power of two.
 */
using System;
using System.IO;

namespace WaveEditor.Exporter.Utils
{
    public static class MiscHelper
    {
        public static readonly string[] AllowedImageExtensions = new string[]
        {
            "png",
            "jpg",
            "bmp",
            "gif"
        };

        /// <summary>
        /// The file must exist. The path is lower-cased before the extension test, so 'A.PNG'
        /// matches 'png'.
        /// </summary>
        public static bool IsImageFile(string file)
        {
            if (File.Exists(file))
            {
                string lowerFile = file.ToLower();

                foreach (string extension in AllowedImageExtensions)
                {
                    if (lowerFile.EndsWith(extension))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decrements k, copies its highest set bit into every lower bit using shifts of 1, 2, 4, 8
        /// and 16, then adds one. For example, 5 becomes 4, then 7, then 8; 8 stays 8; and 0
        /// returns 0. Inputs above 2^30 overflow the int.
        /// </summary>
        public static int FindNextPowerOfTwo(int k)
        {
            k--;
            for (int i = 1; i < sizeof(int) * 8; i <<= 1)
            {
                k = k | k >> i;
            }
            return k + 1;
        }
    }
}
