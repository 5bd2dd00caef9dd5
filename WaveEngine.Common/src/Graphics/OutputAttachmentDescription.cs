using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Pixel format of one render target output, and whether its multisampled content is resolved.
    /// </summary>
    public struct OutputAttachmentDescription : IEquatable<OutputAttachmentDescription>
    {
        public OutputAttachmentDescription(PixelFormat format, bool resolveMSAA = false)
        {
            this.Format = format;
            this.ResolveMSAA = resolveMSAA;
        }

        public PixelFormat Format;
        public bool ResolveMSAA;

        /// <inheritdoc/>
        public bool Equals(OutputAttachmentDescription other)
        {
            // Equal only when both format and resolve flag match.
            return this.Format == other.Format && this.ResolveMSAA == other.ResolveMSAA;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is OutputAttachmentDescription && this.Equals((OutputAttachmentDescription)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                // Format value, negated when ResolveMSAA is false. Example: format 10 hashes to 10
                // or -10. Format 0 hashes to 0 either way.
                return (int)this.Format * (this.ResolveMSAA ? 1 : -1);
            }
        }

        /// <summary>
        /// Equality operator for OutputAttachmentDescription
        /// </summary>
        /// <param name="value1">Current output attachment description</param>
        /// <param name="value2">Other output attachment description</param>
        /// <returns>True if both output attachment description have the same pixel format and the same MSAA resolve mode. False otherwise.</returns>
        public static bool operator ==(OutputAttachmentDescription value1, OutputAttachmentDescription value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Not equality operator for OutputAttachmentDescription
        /// </summary>
        /// <param name="value1">Current output attachment description</param>
        /// <param name="value2">Other output attachment description</param>
        /// <returns>True if both output attachment description have a different pixel format or a different MSAA resolve mode. False otherwise.</returns>
        public static bool operator !=(OutputAttachmentDescription value1, OutputAttachmentDescription value2)
        {
            return !value1.Equals(value2);
        }
    }
}
