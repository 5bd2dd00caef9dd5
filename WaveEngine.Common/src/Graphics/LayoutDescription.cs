using System;
using System.Collections.Generic;
using System.IO;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Layout description, used in VertexBuffer
    /// </summary>
    public class LayoutDescription : IEquatable<LayoutDescription>
    {
        /// <summary>
        /// List of elements descriptions
        /// </summary>
        public List<ElementDescription> Elements;

        /// <summary>
        /// Defines how the buffer is stepped
        /// </summary>
        public VertexStepFunction StepFunction;

        /// <summary>
        /// If step function type is PerInstance this property indices the step rate between two
        /// step values. If step function type if PerVertex this property is unused.
        /// </summary>
        public int StepRate;

        /// <summary>
        /// Size in bytes of an element of this layout. On update of the struct the size elements
        /// is updated. Used by buffer object.
        /// </summary>
        public uint Stride;

        /// <summary>
        /// Primary constructor of the class.
        /// </summary>
        /// <param name="stepFunction">Define how the buffer is stepped. Use PerVertex to pass one value by vertex. Use PerInstance to pass a value to
        /// a group of vertex, in this case you need to use the StepRate property to pass a value to N vertices.</param>
        /// <param name="stepRate">If step function type is PerInstance this property indices the step rate between two
        /// step values. If step function type if PerVertex this property is unused.</param>
        public LayoutDescription(VertexStepFunction stepFunction = VertexStepFunction.PerVertexData, uint stepRate = 0)
        {
            this.StepFunction = stepFunction;
            this.StepRate = (int)stepRate;
            // Stride starts at 0 and grows with each Add.
            this.Stride = 0;
            this.Elements = new List<ElementDescription>();
        }

        /// <summary>
        /// Add an element to the layout buffer
        /// </summary>
        /// <param name="element">ElementDescription to add</param>
        /// <returns>This LayoutDescription object for chained calls</returns>
        public LayoutDescription Add(ElementDescription element)
        {
            // An Offset of -1 places the element right after those already added. Example: Float3
            // then Float2 get offsets 0 and 12, and a stride of 20.
            if (element.Offset == -1)
            {
                element.Offset = (int)this.Stride;
            }

            this.Elements.Add(element);
            // Stride grows by the format size even when Offset was given explicitly. An
            // unsupported format throws here, after the element is already in Elements.
            this.Stride += LayoutDescription.GetFormatSizeInBytes(element.Format);

            return this;
        }

        /// <summary>
        /// Returns the size in bytes of an ElementFormat
        /// </summary>
        /// <param name="format">Format to consult</param>
        /// <returns>Size in bytes of the ElementFormat</returns>
        public static uint GetFormatSizeInBytes(ElementFormat format)
        {
            // Size is component count times component bytes. Examples: Short4 is 4 × 2 = 8, and
            // Half2 is 2 × 2 = 4.
            switch (format)
            {
                case ElementFormat.Byte:
                case ElementFormat.ByteNormalized:
                case ElementFormat.UByte:
                case ElementFormat.UByteNormalized:
                    {
                        return 1;
                    }

                case ElementFormat.Byte2:
                case ElementFormat.Byte2Normalized:
                case ElementFormat.UByte2:
                case ElementFormat.UByte2Normalized:
                case ElementFormat.Short:
                case ElementFormat.ShortNormalized:
                case ElementFormat.UShort:
                case ElementFormat.UShortNormalized:
                    {
                        return 2;
                    }

                case ElementFormat.Byte4:
                case ElementFormat.Byte4Normalized:
                case ElementFormat.UByte4:
                case ElementFormat.UByte4Normalized:
                case ElementFormat.Short2:
                case ElementFormat.Short2Normalized:
                case ElementFormat.UShort2:
                case ElementFormat.UShort2Normalized:
                case ElementFormat.Half2:
                case ElementFormat.Float:
                case ElementFormat.Int:
                case ElementFormat.UInt:
                    {
                        return 4;
                    }

                case ElementFormat.Short4:
                case ElementFormat.Short4Normalized:
                case ElementFormat.UShort4:
                case ElementFormat.UShort4Normalized:
                case ElementFormat.Half4:
                case ElementFormat.Float2:
                    {
                        return 8;
                    }

                case ElementFormat.Float3:
                    {
                        return 12;
                    }

                case ElementFormat.Float4:
                    {
                        return 16;
                    }

                default:
                    {
                        // Any format not listed above throws, including three-component byte and
                        // short formats.
                        throw new InvalidOperationException("VertexElementFormat doesn't supported.");
                    }
            }
        }

        /// <inheritdoc/>
        public bool Equals(LayoutDescription other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Null element lists are equal only when both are null.
            if (this.Elements is null || other.Elements is null)
            {
                return this.Elements == other.Elements;
            }

            if (this.Elements.Count != other.Elements.Count)
            {
                return false;
            }

            // Only Elements take part in equality and hashing. StepFunction, StepRate and Stride
            // do not.
            for (int i = 0; i < this.Elements.Count; i++)
            {
                if (this.Elements[i] != other.Elements[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is LayoutDescription && this.Equals((LayoutDescription)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                // Element order affects the hash. Overflow wraps inside unchecked.
                int hash = 19;
                for (int i = 0; i < this.Elements.Count; i++)
                {
                    hash = hash * 401 ^ this.Elements[i].GetHashCode();
                }

                return hash;
            }
        }

        /// <summary>
        /// Equality operator for LayoutDescription
        /// </summary>
        /// <param name="value1">Current layout description</param>
        /// <param name="value2">Other layout description</param>
        /// <returns>True if both layout description has objects with the same features in the same order. False otherwise.</returns>
        public static bool operator ==(LayoutDescription value1, LayoutDescription value2)
        {
            // Two nulls are equal, and a single null is never equal.
            if (ReferenceEquals(value1, value2))
            {
                return true;
            }

            if (value1 is null)
            {
                return false;
            }

            return value1.Equals(value2);
        }

        /// <summary>
        /// Not equality operator for LayoutDescription
        /// </summary>
        /// <param name="value1">Current layout description</param>
        /// <param name="value2">Other layout description</param>
        /// <returns>True if both layout description has objects with the different features in the different order. False otherwise.</returns>
        public static bool operator !=(LayoutDescription value1, LayoutDescription value2)
        {
            return !(value1 == value2);
        }

        /// <summary>
        /// Format is an Int32 element count, the elements, then step function as Int32, step rate
        /// as Int32 and stride as UInt32. Stride is taken from the stream, not recomputed. A
        /// negative count throws when the list is created.
        /// </summary>
        public static LayoutDescription Read(BinaryReader reader)
        {
            var numElements = reader.ReadInt32();
            var newElements = new List<ElementDescription>(numElements);
            for (int j = 0; j < numElements; ++j)
            {
                newElements.Add(ElementDescription.Read(reader));
            }

            var newStepFunction = (VertexStepFunction)reader.ReadInt32();
            var newStepRate = reader.ReadInt32();
            var newStride = reader.ReadUInt32();

            // The object initializer runs the default constructor first and then overrides every
            // field.
            return new LayoutDescription
            {
                StepFunction = newStepFunction,
                StepRate = newStepRate,
                Stride = newStride,
                Elements = newElements,
            };
        }

        /// <summary>
        /// Field order must stay in step with Read.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.Elements.Count);
            foreach (var element in this.Elements)
            {
                element.Write(writer);
            }

            writer.Write((int)this.StepFunction);
            writer.Write(this.StepRate);
            writer.Write(this.Stride);
        }
    }
}
