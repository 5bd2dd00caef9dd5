using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// A bone of a model's skeleton: its place in the hierarchy and its transforms.
    /// </summary>
    public class Bone
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Bone"/> class.
        /// </summary>
        /// <param name="index">The index of the bone in the skeleton.</param>
        /// <param name="parentIndex">The index of the parent bone, or -1 for a root bone.</param>
        /// <param name="name">The bone name.</param>
        /// <param name="localTransform">The transform relative to the parent bone.</param>
        public Bone(int index, int parentIndex, string name, Matrix localTransform)
        {
            this.Index = index;
            this.ParentIndex = parentIndex;
            this.Name = name;
            this.LocalTransform = localTransform;

            // Until the skeleton composes it with the parents, the absolute transform is the
            // local one, which is right for a root bone.
            this.AbsoluteTransform = localTransform;
        }

        /// <summary>
        /// Gets the index of the bone in the skeleton.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the index of the parent bone, or -1 for a root bone.
        /// </summary>
        public int ParentIndex { get; private set; }

        /// <summary>
        /// Gets the bone name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the transform relative to the parent bone.
        /// </summary>
        public Matrix LocalTransform { get; set; }

        /// <summary>
        /// Gets or sets the transform in model space: the local transform composed with those of
        /// the parents.
        /// </summary>
        public Matrix AbsoluteTransform { get; set; }
    }
}
