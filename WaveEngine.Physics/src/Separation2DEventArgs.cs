namespace WaveEngine.Physics
{
    using System;

    /// <summary>
    /// Separation2D EventArgs
    /// </summary>
    public class Separation2DEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Separation2DEventArgs"/> class.
        /// </summary>
        public Separation2DEventArgs() : base()
        {
        }

        /// <summary>
        /// Gets or sets the first body.
        /// </summary>
        /// <value>
        /// The first body.
        /// </value>
        public PhysicsBody2D Body2DA { get; set; }

        /// <summary>
        /// Gets or sets the second body.
        /// </summary>
        /// <value>
        /// The second body.
        /// </value>
        public PhysicsBody2D Body2DB { get; set; }
    }
}
