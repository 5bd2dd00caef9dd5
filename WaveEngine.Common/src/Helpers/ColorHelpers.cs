using System;
using System.Runtime.CompilerServices;
using WaveEngine.Mathematics;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// <see cref="Color"/> helper class
    /// </summary>
    public static class ColorHelpers
    {
        /// <summary>
        /// The gamma used by the shaders to correct sRGB values to linear space.
        /// </summary>
        /// <value>
        /// The gamma.
        /// </value>
        private const float Gamma = 2.2f;

        /// <summary>
        /// The gamma inverse.
        /// </summary>
        /// <value>
        /// The gamma inverse.
        /// </value>
        private const float GammaInverse = 0.45454544f;

        /// <summary>
        /// Convert a color component stored in an sRGB format to linear space.
        /// </summary>
        /// <param name="sRGB">A color component stored in an sRGB format.</param>
        /// <returns>A color component linear space.</returns>
        /// <remarks>
        /// This method doesn't perform any clamp.
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float SRGBToLinear(float sRGB)
        {
            // A pure 2.2 power curve, not the piecewise sRGB transfer function. For example, 0.5
            // becomes about 0.218. Negative inputs give NaN from Math.Pow.
            return (float)System.Math.Pow(sRGB, Gamma);
        }

        /// <summary>
        /// Convert a color vector (in sRGB format) to linear space.
        /// </summary>
        /// <param name="sRGB">A color (in sRGB format).</param>
        /// <param name="linear">The converted linear space color.</param>
        /// <remarks>
        /// This method doesn't perform any clamp.
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SRGBToLinear(ref Vector3 sRGB, out Vector3 linear)
        {
            linear.X = (float)System.Math.Pow(sRGB.X, Gamma);
            linear.Y = (float)System.Math.Pow(sRGB.Y, Gamma);
            linear.Z = (float)System.Math.Pow(sRGB.Z, Gamma);
        }

        /// <summary>
        /// Convert a color vector (in sRGB format) to linear space.
        /// </summary>
        /// <param name="sRGB">A color (in sRGB format).</param>
        /// <param name="linear">The converted linear space color.</param>
        /// <remarks>
        /// This method doesn't perform any clamp.
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SRGBToLinear(Vector4 sRGB, out Vector4 linear)
        {
            linear.X = (float)System.Math.Pow(sRGB.X, Gamma);
            linear.Y = (float)System.Math.Pow(sRGB.Y, Gamma);
            linear.Z = (float)System.Math.Pow(sRGB.Z, Gamma);
            // Alpha is copied unchanged; only the colour channels are converted.
            linear.W = sRGB.W;
        }

        /// <summary>
        /// Convert a color vector (in sRGB format) to linear space.
        /// </summary>
        /// <param name="sRGB">A color (in sRGB format).</param>
        /// <param name="linear">The converted linear space color.</param>
        /// <remarks>
        /// This method doesn't perform any clamp.
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SRGBToLinear(ref Vector4 sRGB, out Vector4 linear)
        {
            linear.X = (float)System.Math.Pow(sRGB.X, Gamma);
            linear.Y = (float)System.Math.Pow(sRGB.Y, Gamma);
            linear.Z = (float)System.Math.Pow(sRGB.Z, Gamma);
            linear.W = sRGB.W;
        }

        /// <summary>
        /// Convert a color value to sRGB space.
        /// </summary>
        /// <param name="linear">a color value in linear space.</param>
        /// <returns>a color value in sRGB space.</returns>
        /// <remarks>
        /// This method doesn't perform any clamp.
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float LinearToSRGB(float linear)
        {
            // Inverse of SRGBToLinear: about 0.218 maps back to about 0.5. Negative inputs give
            // NaN.
            return (float)System.Math.Pow(linear, GammaInverse);
        }

        /// <summary>
        /// Convert a color vector to sRGB space.
        /// </summary>
        /// <param name="linear">a linear space color vector .</param>
        /// <param name="sRGB">the color vector converted to sRGB space.</param>
        /// <remarks>
        /// This method doesn't perform any clamp.
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LinearToSRGB(Vector3 linear, out Vector3 sRGB)
        {
            sRGB.X = (float)System.Math.Pow(linear.X, GammaInverse);
            sRGB.Y = (float)System.Math.Pow(linear.Y, GammaInverse);
            sRGB.Z = (float)System.Math.Pow(linear.Z, GammaInverse);
        }

        /// <summary>
        /// Convert a color vector to sRGB space.
        /// </summary>
        /// <param name="linear">a linear space color vector .</param>
        /// <param name="sRGB">the color vector converted to sRGB space.</param>
        /// <remarks>
        /// This method doesn't perform any clamp.
        /// </remarks>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LinearToSRGB(ref Vector4 linear, out Vector4 sRGB)
        {
            sRGB.X = (float)System.Math.Pow(linear.X, GammaInverse);
            sRGB.Y = (float)System.Math.Pow(linear.Y, GammaInverse);
            sRGB.Z = (float)System.Math.Pow(linear.Z, GammaInverse);
            sRGB.W = linear.W;
        }

        /// <summary>
        /// Convert color correlated temperature to RGB linear space.
        /// </summary>
        /// <param name="temperature">Color temperature value.</param>
        /// <param name="linear">The RGB color linear space.</param>
        public static void CCTToLinear(float temperature, out Vector3 linear)
        {
            // Input is clamped to 1000–40000 and divided by 1000, so 6500 becomes 6.5. Every
            // branch below switches at 6.57 on this scale.
            float temp = MathHelper.Clamp(temperature, 1000, 40000) / 1000.0f;
            float tempsqr = temp * temp;

            // Red is 1 below 6.57. Above it, a rational function of temp is used, clamped to [0,
            // 1]. For 6.5 the result is 1.
            linear.X = temp < 6.57f ? 1 : MathHelper.Clamp((1.35651f + 0.216422f * temp + 0.000633715f * tempsqr) / (-3.24223f + 0.918711f * temp), 0, 1);
            // Green uses a different rational function on each side of 6.57, each clamped to [0,
            // 1].
            linear.Y = temp < 6.57f ? MathHelper.Clamp((-399.809f + 414.271f * temp + 111.543f * tempsqr) / (2779.24f + 164.143f * temp + 84.7356f * tempsqr), 0, 1) : MathHelper.Clamp((1370.38f + 734.616f * temp + 0.689955f * tempsqr) / (-4625.69f + 1699.87f * temp), 0, 1);
            // Blue is 1 above 6.57. At or below it, a rational function clamped to [0, 1] is used.
            linear.Z = temp > 6.57f ? 1 : MathHelper.Clamp((348.963f - 523.53f * temp + 183.62f * tempsqr) / (2848.82f - 214.52f * temp + 78.8614f * tempsqr), 0, 1);
        }
    }
}
