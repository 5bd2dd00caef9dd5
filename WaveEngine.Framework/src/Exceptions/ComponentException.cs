using System;
using WaveEngine.Common;

namespace WaveEngine.Framework.Exceptions
{
    /// <summary>
    /// Exception raised inside a component, with the entity and component where it happened.
    /// </summary>
    public class ComponentException : WaveEngineException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentException"/> class.
        /// </summary>
        /// <param name="entity">The entity that owns the component, or null.</param>
        /// <param name="component">The component.</param>
        /// <param name="innerException">The exception raised by the component.</param>
        public ComponentException(Entity entity, Component component, Exception innerException)
            : base(string.Format("{0} component of {1}: {2}", component.GetType().Name, entity != null ? entity.EntityPath : "no entity", innerException.Message), innerException)
        {
        }
    }
}
