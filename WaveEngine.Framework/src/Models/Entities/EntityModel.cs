namespace WaveEngine.Framework.Models.Entities
{
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Model of an <see cref="Entity"/> saved with all its components and children.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Entities", Name = "EntityModel")]
    public class EntityModel : BaseEntityModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityModel"/> class.
        /// </summary>
        public EntityModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityModel"/> class over an entity, with
        /// a model for each child entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public EntityModel(Entity entity)
        {
            this.entity = entity;
            this.Refresh();
        }

        /// <summary>
        /// Builds a new entity with the values, components and children of the model.
        /// </summary>
        public override void RecreateEntity()
        {
            this.entity = new Entity(this.name)
            {
                Tag = this.tag,
                IsVisible = this.isVisible,
                IsActive = !this.isDisabled,
                IsStatic = this.isStatic,
                IsSerializable = this.isSerializable,
            };

            foreach (Component component in this.Components)
            {
                this.entity.AddComponent(component);
            }

            // Children are added in their saved order.
            foreach (BaseEntityModel child in this.Children.OrderBy(c => c.SerializationOrder))
            {
                if (child.Entity != null)
                {
                    this.entity.AddChild(child.Entity);
                }
            }

            base.RecreateEntity();
        }
    }
}
