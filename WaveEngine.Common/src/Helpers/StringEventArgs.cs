using System;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// String EventArgs
    /// </summary>
    public sealed class StringEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// A string value.
        /// </value>
        public string Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringEventArgs"/> class.
        /// </summary>
        /// <param name="value">A string value.</param>
        public StringEventArgs(string value)
        {
            this.Value = value;
        }
    }
}
