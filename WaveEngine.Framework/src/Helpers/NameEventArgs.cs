using System;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Physics3D;

namespace WaveEngine.Framework.Helpers
{
    #region Arguments
    /// <summary>
    /// Name event arguments
    /// </summary>
    public sealed class NameEventArgs : EventArgs
    {
        /// <summary>Gets the old name.</summary>
        /// <value>
        /// The old name.
        /// </value>
        public string OldName { get; private set; }

        /// <summary>Gets the new name.</summary>
        /// <value>
        /// The new name.
        /// </value>
        public string NewName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NameEventArgs"/> class.
        /// </summary>
        /// <param name="oldName">Old name</param>
        /// <param name="newName">New name</param>
        public NameEventArgs(string oldName, string newName)
        {
            this.OldName = oldName;
            this.NewName = newName;
        }
    }

    /// <summary>
    /// Valid name event arguments
    /// </summary>
    public sealed class ValidNameEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the new name.
        /// </summary>
        /// <value>
        /// The new name.
        /// </value>
        public string NewName { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this name is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if valid; otherwise, <c>false</c>.
        /// </value>
        public bool Valid { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidNameEventArgs"/> class.
        /// </summary>
        /// <param name="name">Name</param>
        public ValidNameEventArgs(string name)
        {
            // Valid starts true, and handlers set it to false to reject the name.
            this.NewName = name;
            this.Valid = true;
        }
    }

    #endregion
}
