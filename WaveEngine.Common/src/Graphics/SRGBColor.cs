using System;
using System.Globalization;
using System.Runtime.InteropServices;
using WaveEngine.Mathematics;
using static WaveEngine.Common.Helpers.ColorHelpers;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Explicit 16-byte layout. R, G, B and A overlay AsVector4, and R, G and B overlay AsVector3,
    /// so writing one view changes the others.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct SRGBColor : IEquatable<SRGBColor>
    {
        /// <summary>
        /// A red component
        /// </summary>
        [FieldOffset(0)]
        public float R;

        /// <summary>
        /// A green component
        /// </summary>
        [FieldOffset(4)]
        public float G;

        /// <summary>
        /// A blue component
        /// </summary>
        [FieldOffset(8)]
        public float B;

        /// <summary>
        /// A alpha component
        /// </summary>
        [FieldOffset(12)]
        public float A;

        /// <summary>
        /// Gets or sets the components of the color as a 4-tuple, with red at index 0, green at index 1, blue at index 2, and alpha at index 3.
        /// </summary>
        [FieldOffset(0)]
        public Vector4 AsVector4;

        [FieldOffset(0)]
        public Vector3 AsVector3;

        /// <summary>
        /// A struct constructor must assign every field. The overlapping views are cleared first,
        /// so the components written last win.
        /// </summary>
        public SRGBColor(float r, float g, float b, float a = 1.0f)
        {
            this.AsVector3 = default;
            this.AsVector4 = default;
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        /// <summary>
        /// AsVector3 is written last and covers only the first 12 bytes, so A keeps the 1.0 set
        /// above; (0.2, 0.4, 0.6) gives alpha 1.
        /// </summary>
        public SRGBColor(Vector3 vector)
        {
            this.AsVector4 = default;
            this.R = default;
            this.G = default;
            this.B = default;
            this.A = 1.0f;
            this.AsVector3 = vector;
        }

        /// <summary>
        /// AsVector4 is written last and overwrites all four components, including A.
        /// </summary>
        public SRGBColor(Vector4 vector)
        {
            this.AsVector3 = default;
            this.R = default;
            this.G = default;
            this.B = default;
            this.A = default;
            this.AsVector4 = vector;
        }

        public SRGBColor(ref Color color)
        {
            this.AsVector3 = default;
            this.R = this.G = this.B = this.A = 0.0f;

            // Writes straight into the overlay, filling R, G, B and A from the Color.
            color.ToVector4(out this.AsVector4);
        }

        /// <summary>
        /// Compares whether current instance is equal to specified <see cref="SRGBColor"/> (interface).
        /// </summary>
        /// <param name="other">The <see cref="SRGBColor"/> to compare.</param>
        /// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
        public bool Equals(SRGBColor other)
        {
            return this.Equals(ref other);
        }

        /// <summary>
        /// Compares whether current instance is equal to specified <see cref="SRGBColor"/> .
        /// </summary>
        /// <param name="other">The <see cref="SRGBColor"/> to compare.</param>
        /// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
        public bool Equals(ref SRGBColor other)
        {
            return this.R.Equal(other.R) &&
                    this.G.Equal(other.G) &&
                    this.B.Equal(other.B) &&
                    this.A.Equal(other.A);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var result = false;

            if (obj is SRGBColor srgbColor)
            {
                result = this.Equals(srgbColor);
            }

            return result;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The seed unchecked(17 * 29) is 493; each component hash is then added and the
            // running sum multiplied by 29.
            return (((((unchecked(17 * 29) + this.R.GetHashCode()) * 29) + this.G.GetHashCode()) * 29) + this.B.GetHashCode()) * 29 + this.A.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Uses the current culture, so the decimal separator varies by machine and the text is
            // not meant to be parsed back.
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;
            return string.Format(cultureInfo, "sRGB{{R:{0} G:{1} B:{2} A:{3}}}", this.R.ToString(cultureInfo), this.G.ToString(cultureInfo), this.B.ToString(cultureInfo), this.A.ToString(cultureInfo));
        }

        /// <summary>
        /// Converts the sRGB color to a linear color
        /// </summary>
        /// <param name="linearColor">The resulting linear color</param>
        public void ToLinear(out LinearColor linearColor)
        {
            // linearColor is an out parameter and must be assigned before its AsVector4 can be
            // passed by reference.
            linearColor = default;
            SRGBToLinear(ref this.AsVector4, out linearColor.AsVector4);
        }

        /// <summary>
        /// Converts the sRGB color to sRGB, (a no op)
        /// </summary>
        /// <param name="sRGBColor">The resulting sRGBColor</param>
        public void ToSRGB(out SRGBColor sRGBColor)
        {
            // Already sRGB, so this is a plain copy of the value.
            sRGBColor = this;
        }
    }
}
