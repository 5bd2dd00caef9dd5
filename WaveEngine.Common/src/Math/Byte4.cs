using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// Four bytes, as in a vertex element of format Byte4 (for example skinning bone indices).
    /// </summary>
    [DataContract]
    public struct Byte4
    {
        /// <summary>
        /// The first byte.
        /// </summary>
        [DataMember]
        public byte X;

        /// <summary>
        /// The second byte.
        /// </summary>
        [DataMember]
        public byte Y;

        /// <summary>
        /// The third byte.
        /// </summary>
        [DataMember]
        public byte Z;

        /// <summary>
        /// The fourth byte.
        /// </summary>
        [DataMember]
        public byte W;

        /// <summary>
        /// Initializes a new instance of the <see cref="Byte4"/> struct.
        /// </summary>
        /// <param name="x">The first byte.</param>
        /// <param name="y">The second byte.</param>
        /// <param name="z">The third byte.</param>
        /// <param name="w">The fourth byte.</param>
        public Byte4(byte x, byte y, byte z, byte w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }
    }
}
