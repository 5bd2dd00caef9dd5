using System.Collections.Generic;
using WaveEngine.Framework.Models.Entities;

namespace WaveEngine.Framework.Models
{
    /// <summary>
    /// A container of entity pointers.
    /// </summary>
    public interface IPointersContainer
    {
        /// <summary>
        /// Gets or sets the entity pointers.
        /// </summary>
        /// <value>The entity pointers.</value>
        List<EntityPointer> EntityPointers { get; set; }
    }
}
