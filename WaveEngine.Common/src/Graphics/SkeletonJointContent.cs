namespace WaveEngine.Common.Graphics
{
    using global::System.Runtime.Serialization;
    using WaveEngine.Common.Math;

    /// <summary>
    /// Defines a skeleton join description.
    /// </summary>
    [DataContract]
    public struct SkeletonJointContent
    {
        /// <summary>
        /// The index to the target node of this joint.
        /// </summary>
        [DataMember]
        public int NodeId;

        /// <summary>
        /// The inverse bind pose of this joint skin.
        /// </summary>
        [DataMember]
        public Matrix InverseBindPose;

        /// <summary>
        /// Initializes a new instance of the <see cref="SkeletonJointContent"/> struct.
        /// </summary>
        /// <param name="nodeId">The node identification.</param>
        /// <param name="invBindPose">The inverse bind post.</param>
        public SkeletonJointContent(int nodeId, Matrix invBindPose)
        {
            // SkinContent.Write and Read store these two fields in this order, NodeId then
            // InverseBindPose, so the binary layout depends on it.
            this.NodeId = nodeId;
            this.InverseBindPose = invBindPose;
        }
    }
}
