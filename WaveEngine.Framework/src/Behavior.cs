using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;

namespace WaveEngine.Framework
{
    /// <summary>
    /// A component that the scene updates every frame. The behavior manager runs the behaviors
    /// of its supported families in ascending <see cref="Order"/>.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework")]
    public abstract class Behavior : Component
    {
        /// <summary>
        /// Instances counter, used for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// Initializes a new instance of the <see cref="Behavior"/> class.
        /// </summary>
        protected Behavior()
            : this("Behavior" + instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Behavior"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected Behavior(string name)
            : this(name, FamilyType.DefaultBehavior)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Behavior"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="family">The family.</param>
        protected Behavior(string name, FamilyType family)
            : base(name)
        {
            instances++;
            this.Family = family;
            this.IsActive = true;
        }

        /// <summary>
        /// Gets or sets the family, which decides the manager that updates the behavior.
        /// </summary>
        [DontRenderProperty]
        public FamilyType Family { get; set; }

        /// <summary>
        /// Gets or sets the update order; lower values update first.
        /// </summary>
        [DontRenderProperty]
        public float Order { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the behavior is updated. It updates only when
        /// its entity and every ancestor are active too.
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Called when the activity of the entity changes.
        /// </summary>
        /// <param name="active">Whether the entity is now active.</param>
        public virtual void ActiveNotification(bool active)
        {
        }

        /// <summary>
        /// Updates the behavior if it and its entity are active.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        internal void BaseUpdate(TimeSpan gameTime)
        {
            if (this.IsActive && this.Owner != null && this.Owner.IsActiveInTree)
            {
                try
                {
                    this.Update(gameTime);
                }
                catch (Exception ex) when (!this.CaptureComponentException(ex))
                {
                }
            }
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Family = FamilyType.DefaultBehavior;
            this.IsActive = true;
        }

        /// <summary>
        /// Performs the behavior update.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        protected abstract void Update(TimeSpan gameTime);
    }
}
