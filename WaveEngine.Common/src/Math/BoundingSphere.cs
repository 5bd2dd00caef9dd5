using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A sphere given by its centre and radius.
    /// </summary>
    [DataContract]
    public struct BoundingSphere
    {
        /// <summary>
        /// The centre.
        /// </summary>
        [DataMember]
        public Vector3 Center;

        /// <summary>
        /// The radius.
        /// </summary>
        [DataMember]
        public float Radius;
    }
}
