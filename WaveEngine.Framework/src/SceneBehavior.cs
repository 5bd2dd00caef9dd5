using System;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using WaveEngine.Framework.Exceptions;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework
{
    /// <summary>
    /// A scene-level hook that runs every frame before or after the scene managers, depending on
    /// its Order.
    /// </summary>
    public abstract class SceneBehavior
    {
        /// <summary>
        /// A static counter that counts the initialize instances.
        /// </summary>
        private static int instances;

        /// <summary>
        /// A flag that indicates whether the behavior it's is active.
        /// </summary>
        private bool isActive;

        #region Order Enumeration

        /// <summary>
        /// Defines the scene-behaviors execution order.
        /// </summary>
        public enum Order
        {
            /// <summary>
            /// Executes before the default scene-managers update.
            /// </summary>
            PreUpdate,

            /// <summary>
            /// Executes after the default scene-managers update.
            /// </summary>
            PostUpdate,
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the behavior instance.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the behavior it's is active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }

            set
            {
                this.isActive = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference to the <see cref="Framework.Scene"/> where this behavior was added.
        /// </summary>
        protected internal Scene Scene { get; internal set; }
        #endregion

        #region Initialize

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneBehavior" /> class.
        /// </summary>
        protected SceneBehavior()
            : this("SceneBehavior" + instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneBehavior" /> class.
        /// </summary>
        /// <param name="name">The name of the behavior.</param>
        protected SceneBehavior(string name)
        {
            instances++;
            this.Name = name;

            this.isActive = true;
        }
        #endregion

        /// <summary>
        /// Converts to string using the name.
        /// </summary>
        /// <returns>A string that represent the behavior name.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Refactoring Framework")]
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Resolve dependecies.
        /// </summary>
        internal void BaseResolveDependencies()
        {
            try
            {
                this.ResolveDependencies();
            }
            catch (Exception resolveDependencies) when (!this.CaptureSceneBehaviorException(resolveDependencies))
            {
            }
        }

        /// <summary>
        /// Updates the behavior if it's active.
        /// </summary>
        /// <param name="gameTime">The time elapsed since last execution.</param>
        internal void BaseUpdate(TimeSpan gameTime)
        {
            // Inactive behaviours skip Update but still resolve dependencies.
            if (this.IsActive)
            {
                try
                {
                    this.Update(gameTime);
                }
                catch (Exception updateException) when (!this.CaptureSceneBehaviorException(updateException))
                {
                }
            }
        }

        internal bool CaptureSceneBehaviorException(Exception ex)
        {
            ErrorHandler errorHandler = WaveServices.GetService<ErrorHandler>(true);
            // With no ErrorHandler registered the exception counts as captured and is swallowed.
            return errorHandler == null || errorHandler.CaptureException(new SceneBehaviorException(this, ex));
        }

        /// <summary>
        /// Executes the behavior operations each frame.
        /// </summary>
        /// <param name="gameTime">The time elapsed since last execution.</param>
        protected abstract void Update(TimeSpan gameTime);

        /// <summary>
        /// Gets all reference of behaviors and managers that this behavior will interact.
        /// </summary>
        protected internal abstract void ResolveDependencies();
    }
}
