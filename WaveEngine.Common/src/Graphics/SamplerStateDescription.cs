/*
 * A value type describing how a texture is sampled: filtering, per-axis addressing, LOD range and
 * bias, anisotropy, comparison function and border color. Default builds a description through
 * SetDefault. Equality and GetHashCode cover the same ten fields, so equal descriptions hash alike
 * and can serve as dictionary keys.
 */
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    public struct SamplerStateDescription : IEquatable<SamplerStateDescription>
    {
        public TextureFilter Filter;
        public TextureAddressMode AddressU;
        public TextureAddressMode AddressV;
        public TextureAddressMode AddressW;
        public float MipLODBias;
        public int MaxAnisotropy;
        public ComparisonFunction ComparisonFunc;
        public Color BorderColor;
        public float MinLOD;
        public float MaxLOD;

        /// <summary>
        /// Gets the border color as a vector with each channel from 0 to 1.
        /// </summary>
        public Vector4 BorderColorVector
        {
            get
            {
                // Converted anew on each read; nothing is cached.
                return this.BorderColor.ToVector4();
            }
        }

        public static SamplerStateDescription Default
        {
            get
            {
                // The struct starts zeroed, and SetDefault then overwrites every one of its ten
                // fields.
                SamplerStateDescription description = default;
                description.SetDefault();
                return description;
            }
        }

        /// <summary>
        /// Assigns all ten fields, so calling it on an existing description discards every earlier
        /// value. The defaults are linear min/mag/mip filtering, clamping on all three axes, an LOD
        /// range of -1000 to 1000, no bias, anisotropy 1, comparison Never and a white border.
        /// </summary>
        public void SetDefault()
        {
            Filter = TextureFilter.MinLinearMagLinearMipLinear;
            AddressU = TextureAddressMode.Clamp;
            AddressV = TextureAddressMode.Clamp;
            AddressW = TextureAddressMode.Clamp;
            MinLOD = -1000;
            MaxLOD = 1000;
            MipLODBias = 0f;
            MaxAnisotropy = 1;
            ComparisonFunc = ComparisonFunction.Never;
            BorderColor = Color.White;
        }

        public bool Equals(SamplerStateDescription other)
        {
            // MinLOD and MaxLOD are compared with float.Equals but MipLODBias with ==. As a
            // result, two NaN LOD bounds count as equal, while two NaN biases do not.
            return this.Filter == other.Filter
                && this.AddressU == other.AddressU
                && this.AddressV == other.AddressV
                && this.AddressW == other.AddressW
                && this.MinLOD.Equals(other.MinLOD)
                && this.MaxLOD.Equals(other.MaxLOD)
                && this.MipLODBias == other.MipLODBias
                && this.MaxAnisotropy == other.MaxAnisotropy
                && this.ComparisonFunc == other.ComparisonFunc
                && this.BorderColor == other.BorderColor;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            // A null argument was rejected above; any object that is not a SamplerStateDescription
            // is unequal.
            return obj is SamplerStateDescription && this.Equals((SamplerStateDescription)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies the running value by 397 and XORs in the next field.
                // Example: Filter 2 and AddressU 1 give 2*397 ^ 1 = 795. The unchecked block lets
                // products wrap on overflow instead of throwing.
                var hashCode = (int)this.Filter;
                hashCode = (hashCode * 397) ^ (int)this.AddressU;
                hashCode = (hashCode * 397) ^ (int)this.AddressV;
                hashCode = (hashCode * 397) ^ (int)this.AddressW;
                hashCode = (hashCode * 397) ^ this.MinLOD.GetHashCode();
                hashCode = (hashCode * 397) ^ this.MaxLOD.GetHashCode();
                hashCode = (hashCode * 397) ^ this.MipLODBias.GetHashCode();
                hashCode = (hashCode * 397) ^ this.MaxAnisotropy;
                hashCode = (hashCode * 397) ^ (int)this.ComparisonFunc;
                hashCode = (hashCode * 397) ^ this.BorderColor.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Both operators delegate to Equals. Since this is a struct, neither side can be null.
        /// </summary>
        public static bool operator ==(SamplerStateDescription value1, SamplerStateDescription value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(SamplerStateDescription value1, SamplerStateDescription value2)
        {
            return !value1.Equals(value2);
        }
    }
}
