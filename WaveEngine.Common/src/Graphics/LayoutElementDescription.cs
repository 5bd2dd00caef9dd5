using System;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// One resource binding: slot, resource type, shader stages, dynamic offset flag and range.
    /// </summary>
    public struct LayoutElementDescription : IEquatable<LayoutElementDescription>
    {
        public LayoutElementDescription(uint slot, ResourceType type, ShaderStages stages, bool allowDynamicOffset = false, uint size = 0)
        {
            this.Slot = slot;
            this.Type = type;
            this.Stages = stages;
            this.AllowDynamicOffset = allowDynamicOffset;
            // The size parameter is stored as Range.
            this.Range = size;
        }

        public bool Equals(LayoutElementDescription other)
        {
            // AllowDynamicOffset and Range are ignored. Descriptions differing only in those
            // compare equal.
            return this.Slot == other.Slot && this.Type == other.Type && this.Stages == other.Stages;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is LayoutElementDescription && this.Equals((LayoutElementDescription)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same three fields Equals compares. Slot is cast to int and overflow
                // wraps.
                return ((int)this.Slot * 397 ^ this.Type.GetHashCode()) * 397 ^ this.Stages.GetHashCode();
            }
        }

        /// <summary>
        /// Equality operator for LayoutElementDescription
        /// </summary>
        /// <param name="value1">Current layout element description</param>
        /// <param name="value2">Other layout element description</param>
        /// <returns>True if both layout element description has same slot, type and stages. False otherwise.</returns>
        public static bool operator ==(LayoutElementDescription value1, LayoutElementDescription value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Not equality operator for LayoutElementDescription
        /// </summary>
        /// <param name="value1">Current layout element description</param>
        /// <param name="value2">Other layout element description</param>
        /// <returns>True if both layout element description has different slot, type or stage. False otherwise.</returns>
        public static bool operator !=(LayoutElementDescription value1, LayoutElementDescription value2)
        {
            return !value1.Equals(value2);
        }

        public readonly uint Slot;
        public readonly ResourceType Type;
        public readonly ShaderStages Stages;
        public readonly bool AllowDynamicOffset;
        public readonly uint Range;
    }
}
