using System.Collections.Generic;
using WaveEngine.Framework;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    /// <summary>
    /// base class for the editor helper decorators.
    /// </summary>
    public abstract class BaseHelper : BaseDecorator
    {
        /// <summary>
        /// Gets or sets a value indicating wether this helper is visible.
        /// </summary>
        public virtual bool Visible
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
        /// Does nothing by default; subclasses override it to attach the helper to target entities.
        /// </summary>
        public virtual void LinkTo(List<Entity> targets)
        {
        }
    }
}
