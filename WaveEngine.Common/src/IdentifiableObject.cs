using System;
using WaveEngine.Common.Attributes;

namespace WaveEngine.Common
{
    /// <summary>
    /// Identify an entity or component.
    /// </summary>
    public abstract class IdentifiableObject
    {
        /// <summary>
        /// The identifier.
        /// </summary>
        private Guid id;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.Common.IdentifiableObject"/> class.
        /// </summary>
        public IdentifiableObject()
        {
            // Every new instance gets a fresh Guid, which a deserializer can later overwrite
            // through the Id setter.
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [WaveMember(0)]
        public Guid Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }
    }
}
