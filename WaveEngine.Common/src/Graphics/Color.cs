using System;
using System.Globalization;
using System.Runtime.Serialization;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// A colour of four bytes, laid out in memory as R, G, B, A: the layout of an RGBA8 pixel and
    /// of a normalized unsigned-byte vertex colour. Packed into a uint, R is the lowest byte
    /// (0xAABBGGRR).
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.Graphics")]
    public struct Color : IEquatable<Color>
    {
        /// <summary>
        /// The red channel.
        /// </summary>
        [DataMember]
        public byte R;

        /// <summary>
        /// The green channel.
        /// </summary>
        [DataMember]
        public byte G;

        /// <summary>
        /// The blue channel.
        /// </summary>
        [DataMember]
        public byte B;

        /// <summary>
        /// The alpha channel; 255 is opaque.
        /// </summary>
        [DataMember]
        public byte A;

        /// <summary>
        /// Initializes a new instance of the <see cref="Color"/> struct from bytes.
        /// </summary>
        /// <param name="r">The red channel.</param>
        /// <param name="g">The green channel.</param>
        /// <param name="b">The blue channel.</param>
        /// <param name="a">The alpha channel.</param>
        public Color(byte r, byte g, byte b, byte a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Color"/> struct from channels in [0, 1];
        /// values outside are clamped.
        /// </summary>
        /// <param name="r">The red channel.</param>
        /// <param name="g">The green channel.</param>
        /// <param name="b">The blue channel.</param>
        /// <param name="a">The alpha channel.</param>
        public Color(float r, float g, float b, float a)
        {
            this.R = ToByte(r);
            this.G = ToByte(g);
            this.B = ToByte(b);
            this.A = ToByte(a);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Color"/> struct, opaque, from channels in [0, 1].
        /// </summary>
        /// <param name="r">The red channel.</param>
        /// <param name="g">The green channel.</param>
        /// <param name="b">The blue channel.</param>
        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Color"/> struct as an opaque gray.
        /// </summary>
        /// <param name="gray">The value of the red, green and blue channels.</param>
        public Color(byte gray)
            : this(gray, gray, gray, byte.MaxValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Color"/> struct from a packed value, as
        /// <see cref="ToUnsignedInt"/> gives it (0xAABBGGRR).
        /// </summary>
        /// <param name="packedValue">The packed value.</param>
        public Color(uint packedValue)
        {
            this.R = (byte)packedValue;
            this.G = (byte)(packedValue >> 8);
            this.B = (byte)(packedValue >> 16);
            this.A = (byte)(packedValue >> 24);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Color"/> struct from a hexadecimal string,
        /// "#RRGGBB" (opaque) or "#RRGGBBAA"; the '#' may be left out.
        /// </summary>
        /// <param name="hex">The hexadecimal colour.</param>
        public Color(string hex)
        {
            string digits = hex.TrimStart('#');
            this.R = byte.Parse(digits.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            this.G = byte.Parse(digits.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            this.B = byte.Parse(digits.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            this.A = digits.Length >= 8 ? byte.Parse(digits.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) : byte.MaxValue;
        }

        /// <summary>Gets black (0, 0, 0, 255).</summary>
        public static Color Black => new Color(0, 0, 0, 255);

        /// <summary>Gets blue (0, 0, 255, 255).</summary>
        public static Color Blue => new Color(0, 0, 255, 255);

        /// <summary>Gets dark gray (169, 169, 169, 255).</summary>
        public static Color DarkGray => new Color(169, 169, 169, 255);

        /// <summary>Gets gray (128, 128, 128, 255).</summary>
        public static Color Gray => new Color(128, 128, 128, 255);

        /// <summary>Gets green (0, 128, 0, 255).</summary>
        public static Color Green => new Color(0, 128, 0, 255);

        /// <summary>Gets light gray (211, 211, 211, 255).</summary>
        public static Color LightGray => new Color(211, 211, 211, 255);

        /// <summary>Gets orange (255, 165, 0, 255).</summary>
        public static Color Orange => new Color(255, 165, 0, 255);

        /// <summary>Gets red (255, 0, 0, 255).</summary>
        public static Color Red => new Color(255, 0, 0, 255);

        /// <summary>Gets transparent black (0, 0, 0, 0).</summary>
        public static Color Transparent => new Color(0, 0, 0, 0);

        /// <summary>Gets white (255, 255, 255, 255).</summary>
        public static Color White => new Color(255, 255, 255, 255);

        /// <summary>Gets white smoke (245, 245, 245, 255).</summary>
        public static Color WhiteSmoke => new Color(245, 245, 245, 255);

        /// <summary>Gets yellow (255, 255, 0, 255).</summary>
        public static Color Yellow => new Color(255, 255, 0, 255);

        /// <summary>
        /// An opaque colour from channels in [0, 1] held in X (red), Y (green) and Z (blue).
        /// </summary>
        /// <param name="vector">The channels.</param>
        /// <returns>The colour.</returns>
        public static Color FromVector3(ref Vector3 vector)
        {
            return new Color(vector.X, vector.Y, vector.Z, 1f);
        }

        /// <summary>
        /// A colour from channels in [0, 1] held in X (red), Y (green), Z (blue) and W (alpha).
        /// </summary>
        /// <param name="vector">The channels.</param>
        /// <returns>The colour.</returns>
        public static Color FromVector4(ref Vector4 vector)
        {
            return new Color(vector.X, vector.Y, vector.Z, vector.W);
        }

        /// <summary>
        /// Linear interpolation between two colours, channel by channel.
        /// </summary>
        /// <param name="value1">The colour at amount 0.</param>
        /// <param name="value2">The colour at amount 1.</param>
        /// <param name="amount">The weight of value2, in [0, 1].</param>
        /// <returns>The interpolated colour.</returns>
        public static Color Lerp(Color value1, Color value2, float amount)
        {
            return new Color(
                (byte)global::System.Math.Round(value1.R + ((value2.R - value1.R) * amount)),
                (byte)global::System.Math.Round(value1.G + ((value2.G - value1.G) * amount)),
                (byte)global::System.Math.Round(value1.B + ((value2.B - value1.B) * amount)),
                (byte)global::System.Math.Round(value1.A + ((value2.A - value1.A) * amount)));
        }

        /// <summary>
        /// The channels in [0, 1]: X red, Y green, Z blue, W alpha.
        /// </summary>
        /// <returns>The channels.</returns>
        public Vector4 ToVector4()
        {
            return new Vector4(this.R / 255f, this.G / 255f, this.B / 255f, this.A / 255f);
        }

        /// <summary>
        /// Writes the channels in [0, 1]: X red, Y green, Z blue, W alpha.
        /// </summary>
        /// <param name="result">The vector written to.</param>
        public void ToVector4(ref Vector4 result)
        {
            result.X = this.R / 255f;
            result.Y = this.G / 255f;
            result.Z = this.B / 255f;
            result.W = this.A / 255f;
        }

        /// <summary>
        /// The colour packed into a uint, R in the lowest byte (0xAABBGGRR).
        /// </summary>
        /// <returns>The packed value.</returns>
        public uint ToUnsignedInt()
        {
            return this.R | ((uint)this.G << 8) | ((uint)this.B << 16) | ((uint)this.A << 24);
        }

        /// <inheritdoc />
        public bool Equals(Color other) => this.R == other.R && this.G == other.G && this.B == other.B && this.A == other.A;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Color other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => (int)this.ToUnsignedInt();

        /// <inheritdoc />
        public override string ToString() => string.Format("{{R:{0} G:{1} B:{2} A:{3}}}", this.R, this.G, this.B, this.A);

        /// <summary>
        /// Scales every channel, alpha included, as premultiplied colours fade.
        /// </summary>
        /// <param name="value">The colour.</param>
        /// <param name="scale">The factor, in [0, 1].</param>
        /// <returns>The scaled colour; channels are clamped to [0, 255].</returns>
        public static Color operator *(Color value, float scale)
        {
            return new Color(
                ClampByte(value.R * scale),
                ClampByte(value.G * scale),
                ClampByte(value.B * scale),
                ClampByte(value.A * scale));
        }

        /// <summary>Equality.</summary>
        public static bool operator ==(Color value1, Color value2) => value1.Equals(value2);

        /// <summary>Inequality.</summary>
        public static bool operator !=(Color value1, Color value2) => !value1.Equals(value2);

        private static byte ToByte(float value)
        {
            return ClampByte(value * 255f);
        }

        private static byte ClampByte(float value)
        {
            return (byte)(value < 0f ? 0f : (value > 255f ? 255f : (float)global::System.Math.Round(value)));
        }
    }
}
