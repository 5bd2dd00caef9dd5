using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a file or folder path in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsPath : RenderProperty
    {
        /// <summary>
        /// The kind of path.
        /// </summary>
        public enum PathType
        {
            /// <summary>
            /// A file path.
            /// </summary>
            File,

            /// <summary>
            /// A folder path.
            /// </summary>
            Folder,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsPath"/> class.
        /// </summary>
        /// <param name="type">The kind of path.</param>
        public RenderPropertyAsPath(PathType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// Gets the kind of path.
        /// </summary>
        public PathType Type { get; private set; }
    }
}
