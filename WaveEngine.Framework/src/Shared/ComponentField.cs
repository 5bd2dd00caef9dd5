using System;

namespace WaveEngine.Framework.Shared
{
    /// <summary>
    /// Attribute that enables property inspection and serialization
    /// </summary>
    public class ComponentField : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentField" /> class.
        /// </summary>
        public ComponentField()
        {
        }
    }
}
