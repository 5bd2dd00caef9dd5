using System;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// An action that the 3D simulation runs each step.
    /// </summary>
    public interface IPhysicAction3D : IDisposable
    {
        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        /// <value>The user data.</value>
        object UserData { get; set; }

        /// <summary>
        /// Gets the internal controller object.
        /// </summary>
        /// <value>The internal controller object.</value>
        object InternalController { get; }
    }
}
