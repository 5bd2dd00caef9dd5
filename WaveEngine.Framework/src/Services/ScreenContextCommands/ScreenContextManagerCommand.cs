namespace WaveEngine.Framework.Services.ScreenContextCommands
{
    /// <summary>
    /// A request queued on the <see cref="ScreenContextManager"/> and carried out on a later
    /// update.
    /// </summary>
    internal abstract class ScreenContextManagerCommand
    {
        /// <summary>
        /// The manager that carries out the request.
        /// </summary>
        protected ScreenContextManager screenContextManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenContextManagerCommand"/> class.
        /// </summary>
        /// <param name="screenContextManager">The manager.</param>
        protected ScreenContextManagerCommand(ScreenContextManager screenContextManager)
        {
            this.screenContextManager = screenContextManager;
        }

        /// <summary>
        /// Carries out the request.
        /// </summary>
        public abstract void Execute();
    }
}
