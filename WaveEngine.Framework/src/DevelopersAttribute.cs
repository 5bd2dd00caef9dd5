using System;

namespace WaveEngine.Framework
{
    /// <summary>
    /// This attribute helps to indicate who created the current developer item.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    public sealed class DevelopersAttribute : Attribute
    {
        /// <summary>
        /// The developers name
        /// </summary>
        private string developers;

        /// <summary>
        /// Gets the developers name.
        /// </summary>
        /// <value>
        /// The developers.
        /// </value>
        public string Developers
        {
            // Returns the text exactly as passed to the constructor.
            get { return this.developers; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DevelopersAttribute"/> class.
        /// </summary>
        /// <param name="developers">The developers involved in the current item.</param>
        public DevelopersAttribute(string developers)
        {
            this.developers = developers;
        }
    }
}
