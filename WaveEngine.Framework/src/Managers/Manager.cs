namespace WaveEngine.Framework.Managers
{
    /// <summary>
    /// Base class of the scene managers.
    /// </summary>
    public abstract class Manager
    {
        /// <summary>
        /// Initializes the manager.
        /// </summary>
        internal void BaseInitialize()
        {
            this.Initialize();
        }

        /// <summary>
        /// Performs the manager initialization.
        /// </summary>
        protected abstract void Initialize();
    }
}
