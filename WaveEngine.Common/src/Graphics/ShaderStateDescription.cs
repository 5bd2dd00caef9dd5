/*
 * An abstract base holding two public lists that pair names with binding slots, one for constant
 * buffers and one for textures.
 */
using System;
using System.Collections.Generic;

namespace WaveEngine.Common.Graphics
{
    public abstract class ShaderStateDescription : IEquatable<ShaderStateDescription>
    {
        public List<(string Name, uint Binding)> constantBuffersBindings;
        public List<(string Name, uint Binding)> texturesBindings;

        public bool Equals(ShaderStateDescription other)
        {
            // Returns false for every argument, including the same instance, so no two
            // descriptions ever compare equal.
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is ShaderStateDescription && this.Equals((ShaderStateDescription)obj);
        }

        /// <summary>
        /// The operators go through Equals, so == is false and != is true for any two non-null
        /// descriptions.
        /// </summary>
        public static bool operator ==(ShaderStateDescription value1, ShaderStateDescription value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(ShaderStateDescription value1, ShaderStateDescription value2)
        {
            return !value1.Equals(value2);
        }

        public override int GetHashCode()
        {
            // Uses the object's default hash, since equality never groups instances together.
            return base.GetHashCode();
        }
    }
}
