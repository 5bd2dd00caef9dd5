using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Exceptions;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework
{
    /// <summary>
    /// Component base class.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework")]
    public abstract class Component : DependencyObject
    {
        /// <summary>
        /// Instances counter.
        /// </summary>
        private static int instances;

        /// <summary>
        /// Indicates if this component is initialized.
        /// </summary>
        protected bool isInitialized;

        /// <summary>
        /// Occurs on end entity initialization.
        /// </summary>
        public event EventHandler OnComponentInitialized;

        /// <summary>
        /// Occurs when the component is removed from an entity.
        /// </summary>
        public event EventHandler OnComponentRemoved;

        /// <summary>
        /// Gets the name of this component.
        /// </summary>
        /// <value>The name of this component.</value>
        [DontRenderProperty]
        public string Name { get; private set; }

        /// <summary>
        /// Gets the entity owner.
        /// </summary>
        /// <value>
        /// The entity who owns the component.
        /// </value>
        [DontRenderProperty]
        public Entity Owner { get; internal set; }

        /// <summary>
        /// The components this component depends on.
        /// </summary>
        internal List<Component> Dependencies;

        /// <summary>
        /// Gets the application assets.
        /// </summary>
        protected AssetsContainer Assets { get; private set; }

        /// <summary>
        /// Gets the entity manager.
        /// </summary>
        protected EntityManager EntityManager { get; private set; }

        /// <summary>
        /// Gets the behavior manager.
        /// </summary>
        protected BehaviorManager BehaviorManager { get; private set; }

        /// <summary>
        /// Gets the render manager.
        /// </summary>
        protected RenderManager RenderManager { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Component"/> class.
        /// </summary>
        public Component()
            : this("Component" + Component.instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Component"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected Component(string name)
        {
            // Both constructors count the instance, so the counter grows with every component,
            // named or not. The parameterless constructor reads the counter before this increment:
            // the first component built gets "Component0", and one built after three others of any
            // kind gets "Component3". An empty name is rejected the same way as a null one.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Component.instances++;
            this.Name = name;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns> A new object that is a copy of this instance.</returns>
        public virtual Component Clone()
        {            
            // MemberwiseClone copies every field, so the clone shares Name, the service
            // references, the isInitialized flag and the event subscribers with the original, and
            // the instance counter does not grow. Owner is cleared and Dependencies is replaced so
            // the clone neither points at the original's entity nor shares its dependency list.
            Component clone = (Component)this.MemberwiseClone();
            clone.Owner = null;
            clone.Dependencies = new List<Component>();            
            return clone;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0} : {1}", base.ToString(), this.GetType().Name);
        }

        /// <summary>
        /// Initialize framework services.
        /// </summary>
        internal void InitializeServices()
        {
            // Requires Owner and Owner.Scene to be set. The managers are copied once here and stay
            // as copied until this runs again.
            this.RenderManager = this.Owner.Scene.RenderManager;
            this.Assets = this.Owner.Scene.Assets;
            this.EntityManager = this.Owner.Scene.EntityManager;
            this.BehaviorManager = this.Owner.Scene.BehaviorManager;
        }

        /// <summary>
        /// Initialize this component.
        /// </summary>
        internal void BaseInitialize()
        {
            // The exception filter calls CaptureComponentException before the stack unwinds. When
            // it returns true, which it always does with no ErrorHandler registered, the exception
            // propagates and isInitialized stays false. When it returns false, the exception is
            // swallowed and the component is still marked initialized.
            try
            {
                this.Initialize();

                // Raised only after Initialize returns without throwing.
                if (this.OnComponentInitialized != null)
                {
                    this.OnComponentInitialized(this, null);
                }
            }
            catch (Exception ex) when (!this.CaptureComponentException(ex))
            {
            }

            this.isInitialized = true;
        }

        /// <summary>
        /// Check all dependencies are initialized.
        /// </summary>
        /// <returns>True if all dependencies are initialized. False otherwise.</returns>
        internal bool AllDependenciesInitialized()
        {
            // Null means nothing was resolved or the list was cleared, and that counts as
            // satisfied. An empty list also returns true. The loop stops at the first dependency
            // that is not yet initialized.
            if (this.Dependencies == null)
            {
                return true;
            }

            var result = true;

            for (int i = 0; i < this.Dependencies.Count && result; i++)
            {
                var dependency = this.Dependencies[i];
                result = dependency.isInitialized;
            }

            return result;
        }

        /// <summary>
        /// Clear dependencies.
        /// </summary>
        internal void ClearDependencies()
        {
            if (this.Dependencies != null)
            {
                this.Dependencies.Clear();
                // Setting the list to null, not just emptying it, makes AllDependenciesInitialized
                // report true and makes the next resolution allocate a fresh list.
                this.Dependencies = null;
            }
        }

        /// <summary>
        /// Resolves all dependencies.
        /// </summary>
        internal void BaseResolveDependencies()
        {
            try
            {
                // A missing required service or component surfaces here as an
                // InvalidOperationException. It propagates unless an ErrorHandler is registered
                // and returns false, the same filter as in BaseInitialize.
                this.ResolveDependencies();
            }
            catch (Exception ex) when (!this.CaptureComponentException(ex))
            {
            }
        }

        /// <summary>
        /// Resolves the dependencies.
        /// </summary>
        protected internal virtual void ResolveDependencies()
        {
            DependencyResolver.Instance.ResolveDependencies(this);
        }

        /// <summary>
        /// Performs custom component initialization.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Called by the engine when the component was removed.
        /// </summary>
        protected virtual void Removed()
        {
        }

        /// <summary>
        /// Deletes dependencies.
        /// </summary>
        internal void BaseDeleteDependencies()
        {
            try
            {
                this.DeleteDependencies();
            }
            catch (Exception ex) when (!this.CaptureComponentException(ex))
            {
            }
        }

        /// <summary>
        /// Deletes the dependencies.
        /// </summary>
        protected internal virtual void DeleteDependencies()
        {
            DependencyResolver.Instance.DeleteDependencies(this);
        }

        /// <summary>
        /// Callback when the component was removed.
        /// </summary>
        internal void FireOnComponentRemoved()
        {
            try
            {
                // Removed runs before the OnComponentRemoved subscribers. If it throws, the event
                // is not raised.
                this.Removed();

                if (this.OnComponentRemoved != null)
                {
                    this.OnComponentRemoved(this, null);
                }
            }
            catch (Exception ex) when (!this.CaptureComponentException(ex))
            {
            }
        }

        /// <summary>
        /// Captures the component exception.
        /// </summary>
        /// <param name="ex">The exception to capture.</param>
        /// <returns>If the exception was captured, or not.</returns>
        internal bool CaptureComponentException(Exception ex)
        {
            // Wraps the exception together with the owner and this component. Returning true makes
            // the calling filter let the exception propagate, both when no ErrorHandler is
            // registered and when the handler returns true.
            ErrorHandler errorHandler = WaveServices.GetService<ErrorHandler>(true);
            return errorHandler == null || errorHandler.CaptureException(new ComponentException(this.Owner, this, ex));
        }
    }
}
