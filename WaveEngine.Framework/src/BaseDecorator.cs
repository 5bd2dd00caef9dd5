using System;
using System.Runtime.Serialization;

namespace WaveEngine.Framework
{
    /// <summary>
    /// It allows to set custom information to entities.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework")]
    public abstract class BaseDecorator : IDisposable
    {
        /// <summary>
        /// The entity
        /// </summary>
        protected Entity entity;

        /// <summary>
        /// Gets or sets the decorator entity.
        /// </summary>
        [DataMember]
        public Entity Entity
        {
            get
            {
                return this.entity;
            }

            // The setter is protected, so only subclasses assign the entity. The DataMember
            // attribute on this property lets deserialization restore it as well.
            protected set
            {
                entity = value;
            }
        }

        /// <summary>
        /// Gets the entity name.
        /// </summary>
        public string Name
        {
            // Name, Tag and IsVisible all read through the entity without a null check, so Entity
            // must be set before any of them is used.
            get
            {
                return this.entity.Name;
            }
        }

        /// <summary>
        /// Gets or sets the entity tag.
        /// </summary>
        public string Tag
        {
            get
            {
                return this.entity.Tag;
            }

            set
            {
                this.entity.Tag = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether enabled this entity.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible
        {
            get
            {
                return this.entity.IsVisible;
            }

            set
            {
                this.entity.IsVisible = value;
            }
        }

        /// <summary>
        /// Release the class resource.
        /// </summary>
        public virtual void Dispose()
        {
            // Disposing the decorator disposes its entity as well. With no entity this does
            // nothing.
            if (this.Entity != null)
            {
                this.Entity.Dispose();
            }
        }
    }
}
