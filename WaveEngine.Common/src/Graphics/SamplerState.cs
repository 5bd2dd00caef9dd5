/*
 * A sampler resource that is also an ILoadable. It keeps its description, gets a random Id when
 * built, reports the executing assembly's version as ReaderVersion, and tells dependents about a
 * replacement instance through Invalidated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using WaveEngine.Common.Dependencies;

namespace WaveEngine.Common.Graphics
{
    public abstract class SamplerState : GraphicsResource, ILoadable
    {
        public readonly SamplerStateDescription Description;

        public abstract string Name { get; set; }

        public Guid Id { get; set; }

        public Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        protected SamplerState(GraphicsContext context, ref SamplerStateDescription description)
            : base(context)
        {
            this.Description = description;
            // Every new instance gets a fresh Guid, which callers may overwrite through the
            // setter.
            this.Id = Guid.NewGuid();
        }

        public override void Dispose()
        {
            // Dispose here only unregisters from LoadableDependenciesManager; releasing anything
            // native is left to overrides.
            LoadableDependenciesManager.Unregister(this);
        }

        public void Invalidate(ILoadable newInstance)
        {
            // Passes the replacement to subscribers; does nothing when no one has subscribed.
            this.Invalidated?.Invoke(this, newInstance);
        }

        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// The list is created on first access of Value, so samplers without dependencies never
        /// allocate it.
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();
    }
}
