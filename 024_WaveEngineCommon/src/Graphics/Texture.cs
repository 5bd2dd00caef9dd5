using System;
using System.Collections.Generic;
using System.Reflection;
using WaveEngine.Common.Dependencies;

namespace WaveEngine.Common.Graphics
{
    public abstract class Texture : GraphicsResource, ILoadable
    {
        public readonly TextureDescription Description;

        /// <summary>
        /// Backs Sampler so the dependencies manager can track which sampler this texture uses.
        /// </summary>
        private readonly LoadableDependencyLink<SamplerState> samplerDependency;

        public abstract string Name { get; set; }

        public Guid Id { get; set; }

        public Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// Gets or sets a sampler state for this texture.
        /// </summary>
        /// <value>The sampler state.</value>
        public SamplerState Sampler
        {
            get => this.samplerDependency.Value;
            set => this.samplerDependency.Value = value;
        }

        /// <summary>
        /// Gets a value indicating whether this texture could be attached to framebuffers.
        /// </summary>
        public virtual bool CouldBeAttachedToFramebuffer => true;

        /// <summary>
        /// Lazy allocates the dependency list only when it is first read.
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        protected Texture(
            GraphicsContext context,
            ref TextureDescription description)
            : base(context)
        {
            this.Description = description;
            // Each instance gets a fresh Id, even when descriptions are equal.
            this.Id = Guid.NewGuid();

            // Registered under the Sampler property name through nameof, so the link still matches
            // if the property is renamed.
            this.samplerDependency = LoadableDependenciesManager.RegisterPropertyDependencyLink<SamplerState>(this, nameof(this.Sampler));
        }

        /// <summary>
        /// Removes this texture from dependency tracking; overrides must call base to keep that.
        /// </summary>
        public override void Dispose()
        {
            LoadableDependenciesManager.Unregister(this);
        }

        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }
    }
}
