using System.Runtime.CompilerServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Node for the dynamic bounding volume tree data structure
    /// </summary>
    /// <typeparam name="T">User data type</typeparam>
    public struct DynamicBVHNode<T>
    {
        /// <summary>
        /// The node bounding box
        /// </summary>
        public BoundingBox AABB;

        /// <summary>
        /// The user data
        /// </summary>
        public T UserData;

        /// <summary>
        /// The parent index when the node is active, or the next
        /// free node when the node isn't active.
        /// </summary>
        public int ParentOrNext;

        /// <summary>
        /// The child1 node index
        /// </summary>
        public int Child1;

        /// <summary>
        /// The child2 node index
        /// </summary>
        public int Child2;

        /// <summary>
        /// The node height
        /// A node is a leaf if the height is 0
        /// </summary>
        public int Height;

        /// <summary>
        /// Returns if a node is a leaf (no children)
        /// </summary>
        /// <returns>True if it is a leaf node</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsLeaf()
        {
            // A Child1 of -1 marks a leaf; Child2 is not checked. Any code that builds or frees
            // nodes must set Child1 to -1 for leaves, or they are treated as internal nodes.
            return this.Child1 == -1;
        }
    }
}
