using System;
using System.Runtime.InteropServices;
using WaveEngine.Common.Helpers;
using WaveEngine.Mathematics;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// A linear color.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct LinearColor : IEquatable<LinearColor>
    {
        /// <summary>
        /// Red component of the color.
        /// </summary>
        [FieldOffset(0)]
        public float R;

        /// <summary>
        /// Green component of the color.
        /// </summary>
        [FieldOffset(4)]
        public float G;

        /// <summary>
        /// Blue component of the color.
        /// </summary>
        [FieldOffset(8)]
        public float B;

        /// <summary>
        /// Alpha component of the color.
        /// </summary>
        [FieldOffset(12)]
        public float A;

        /// <summary>
        /// The Vector4 value
        /// </summary>
        [FieldOffset(0)]
        public Vector4 AsVector4;

        /// <summary>
        /// The Vector3 value.
        /// </summary>
        [FieldOffset(0)]
        public Vector3 AsVector3;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearColor"/> struct.
        /// </summary>
        /// <param name="r">Red component.</param>
        /// <param name="g">Green component.</param>
        /// <param name="b">Blue component.</param>
        /// <param name="a">Alpha component.</param>
        public LinearColor(float r, float g, float b, float a = 1f)
        {
            // A struct constructor must assign every field. The overlapping vectors are cleared
            // first, so R, G, B and A written last hold the final values.
            this.AsVector3 = default(Vector3);
            this.AsVector4 = default(Vector4);
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearColor" /> struct.
        /// </summary>
        /// <param name="vector">The vector.</param>
        public LinearColor(Vector3 vector)
        {
            this.AsVector4 = default(Vector4);
            this.R = 0f;
            this.G = 0f;
            this.B = 0f;
            // Alpha defaults to 1 for a colour built from three components.
            this.A = 1f;
            // Assigned last so it overrides the zeroed R, G and B.
            this.AsVector3 = vector;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearColor" /> struct.
        /// </summary>
        /// <param name="vector">The vector.</param>
        public LinearColor(Vector4 vector)
        {
            this.AsVector3 = default(Vector3);
            this.R = 0f;
            this.G = 0f;
            this.B = 0f;
            // Overwritten by the vector's fourth component on the next line.
            this.A = 0f;
            this.AsVector4 = vector;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearColor"/> struct.
        /// </summary>
        /// <param name="sRGB">The sRGB source value.</param>
        public LinearColor(ref Color sRGB)
        {
            this.AsVector3 = default(Vector3);
            // Fields are assigned before AsVector4 is used as an argument, so the struct is fully
            // assigned.
            this.R = this.G = this.B = this.A = 0;
            sRGB.ToVector4(out this.AsVector4);
            // Converts in place, with the same field as ref input and out output.
            ColorHelpers.SRGBToLinear(ref this.AsVector4, out this.AsVector4);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearColor"/> struct.
        /// </summary>
        /// <param name="k">The color temperature in Kelvins.</param>
        public LinearColor(float k)
        {
            // A single float argument selects this temperature constructor, not a grey value.
            // Alpha is 1, and RGB comes from the conversion.
            this.AsVector4 = default(Vector4);
            this.R = 0f;
            this.G = 0f;
            this.B = 0f;
            this.A = 1f;
            ColorHelpers.CCTToLinear(k, out this.AsVector3);
        }

        /// <summary>
        /// Determines whether the specified <see cref="LinearColor" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="LinearColor" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="LinearColor" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(LinearColor other)
        {
            return this.Equals(ref other);
        }

        /// <summary>
        /// Determines whether the specified <see cref="LinearColor" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="LinearColor" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="LinearColor" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ref LinearColor other)
        {
            return this.R.Equal(other.R)
                && this.G.Equal(other.G)
                && this.B.Equal(other.B)
                && this.A.Equal(other.A);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            bool toReturn = false;

            // Null and objects of any other type return false.
            if (obj is LinearColor)
            {
                toReturn = this.Equals((LinearColor)obj);
            }

            return toReturn;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Component order affects the hash. Overflow wraps inside unchecked.
                int hashCode = 17;
                hashCode = (hashCode * 29) + R.GetHashCode();
                hashCode = (hashCode * 29) + G.GetHashCode();
                hashCode = (hashCode * 29) + B.GetHashCode();
                hashCode = (hashCode * 29) + A.GetHashCode();
                return hashCode;
            }
        }
        
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Uses the current culture, so the decimal separator follows the machine's settings.
            var ci = System.Globalization.CultureInfo.CurrentCulture;
            return string.Format(ci, "Linear{{R:{0} G:{1} B:{2} A:{3}}}", this.R.ToString(ci), this.G.ToString(ci), this.B.ToString(ci), this.A.ToString(ci));
        }

        /// <summary>
        /// Converts this color to a linear color.
        /// </summary>
        /// <param name="linearColor">The linear color result.</param>
        public void ToLinear(out LinearColor linearColor)
        {
            // Already linear, so the result is a copy.
            linearColor = this;
        }

        /// <summary>
        /// Converts this color to a linear color.
        /// </summary>
        /// <returns>The linear color result.</returns>
        public LinearColor ToLinear()
        {
            return this;
        }

        /// <summary>
        /// Converts this color to a SRGB color.
        /// </summary>
        /// <param name="sRGBColor">The SRGB color result</param>
        public void TosRGB(out SRGBColor sRGBColor)
        {
            // Assigns the whole result first so fields not covered by AsVector4 are defined.
            sRGBColor = default(SRGBColor);

            ColorHelpers.LinearToSRGB(ref this.AsVector4, out sRGBColor.AsVector4);
        }

        /// <summary>
        /// Converts this color to a SRGB color
        /// </summary>
        /// <returns>The SRGB color result</returns>
        public SRGBColor TosRGB()
        {
            var sRGBColor = default(SRGBColor);

            ColorHelpers.LinearToSRGB(ref this.AsVector4, out sRGBColor.AsVector4);

            return sRGBColor;
        }

        /// <summary>
        /// Converts this color to a color.
        /// </summary>
        /// <param name="color">The color result.</param>
        public void ToColor(out Color color)
        {
            Vector4 temp;
            // Colour is packed from sRGB-encoded values, so conversion happens before packing.
            ColorHelpers.LinearToSRGB(ref this.AsVector4, out temp);
            Color.FromVector4(ref temp, out color);
        }

        /// <summary>
        /// Converts this color to an encoded sRGB color.
        /// </summary>
        /// <returns>The encoded srGB result.</returns>
        public Color ToColor()
        {
            Vector4 temp;
            ColorHelpers.LinearToSRGB(ref this.AsVector4, out temp);
            Color color;
            Color.FromVector4(ref temp, out color);
            return color;
        }
    }
}
