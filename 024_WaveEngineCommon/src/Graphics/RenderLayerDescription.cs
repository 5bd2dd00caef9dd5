using System;
using System.Collections.Generic;
using System.Reflection;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Dependencies;

namespace WaveEngine.Common.Graphics
{
    public class RenderLayerDescription : ILoadable
    {
        /// <summary>
        /// The attribute carries the range -512 to 511. Assignments in code are not checked here.
        /// </summary>
        [RenderPropertyAsInput(-512, 511)]
        public int Order;

        /// <summary>
        /// Order of sort mode
        /// </summary>
        public SortMode SortMode;


        private RenderStateDescription renderState;
        public RenderStateDescription RenderState
        {
            get => this.renderState;
            set
            {
                this.renderState = value;

                // Raised on every set, even with an unchanged value, with null event args.
                this.RenderLayerStateChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Void constructor, creates a RenderLayerDescription with default values.
        /// </summary>
        public RenderLayerDescription()
        {
            // Set through the property, but nothing is subscribed yet, so no event fires.
            this.RenderState = new RenderStateDescription
            {
                RasterizerState = RasterizerStates.CullBack,
                BlendState = BlendStates.Opaque,
                DepthStencilState = DepthStencilStates.ReadWrite
            };

            this.Order = 0;
            this.SortMode = SortMode.FrontToBack;
        }

        public event EventHandler RenderLayerStateChanged;

        public Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// Id is not part of the hash. Equals is not overridden, so equality stays by reference.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = this.RenderState.GetHashCode();
                hash = (hash * 397) ^ this.Order.GetHashCode();
                hash = (hash * 397) ^ this.SortMode.GetHashCode();
                return hash;
            }
        }

        public void Dispose()
        {
            // Removes this instance from the loadable dependency registry.
            LoadableDependenciesManager.Unregister(this);
        }

        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }
    }
}
