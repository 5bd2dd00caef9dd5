using System;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Bool EventArgs
    /// </summary>
    public sealed class BoolEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// A bool value.
        /// </value>
        public bool Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoolEventArgs"/> class.
        /// </summary>
        /// <param name="value">if set to <c>true</c> a bool value.</param>
        public BoolEventArgs(bool value)
        {
            // Set only here. The private setter keeps the value read-only for event handlers.
            this.Value = value;
        }
    }
}
