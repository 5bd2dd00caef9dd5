/*
 * Identifies a native surface by a type tag and one or more platform handles. The single-handle
 * constructor wraps its handle in a one-element array.
 */
using System;

namespace WaveEngine.Common.Graphics
{
    public struct SurfaceInfo : IEquatable<SurfaceInfo>
    {
        public enum SurfaceTypes
        {
            Forms = 0,
            WPF = 1,
            Wayland = 2,
            GTK = 3,
            SDL = 4,
            Android = 5,
            IOS = 6,
            UWP = 7,
            Web = 8,
            MixedReality = 9,
        }

        public SurfaceTypes Type;

        public IntPtr[] Handles;

        public SurfaceInfo(IntPtr handle, SurfaceTypes type)
            : this(new IntPtr[] { handle }, type)
        {
        }

        public SurfaceInfo(IntPtr[] handles, SurfaceTypes type)
        {
            this.Handles = handles;
            this.Type = type;
        }

        public bool Equals(SurfaceInfo other)
        {
            // Handles is compared by reference, so the same handle values held in two different
            // arrays make the infos unequal.
            return this.Handles == other.Handles && this.Type == other.Type;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // A default SurfaceInfo has null Handles, which throws here. The (int)(long) cast
                // keeps only the low 32 bits of each handle.
                for (int i = 0; i < this.Handles.Length; i++)
                {
                    // Example: handles 5 and 7 give 0*397 ^ 5 = 5, then 5*397 ^ 7 = 1978, before
                    // the type is mixed in.
                    hashCode = (hashCode * 397) ^ (int)(long)this.Handles[i];
                }

                hashCode = (hashCode * 397) ^ (int)this.Type;
                return hashCode;
            }
        }
    }
}
