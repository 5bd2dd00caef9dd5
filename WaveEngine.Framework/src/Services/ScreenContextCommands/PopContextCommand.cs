namespace WaveEngine.Framework.Services.ScreenContextCommands
{
    /// <summary>
    /// Pops the context on top of the stack.
    /// </summary>
    internal class PopContextCommand : ScreenContextManagerCommand
    {
        private ScreenTransition transition;
        private bool doDispose;

        /// <summary>
        /// Initializes a new instance of the <see cref="PopContextCommand"/> class.
        /// </summary>
        /// <param name="transition">The transition, or null.</param>
        /// <param name="screenContextManager">The manager.</param>
        /// <param name="doDispose">Whether the popped context is disposed at the end of the transition.</param>
        public PopContextCommand(ScreenTransition transition, ScreenContextManager screenContextManager, bool doDispose)
            : base(screenContextManager)
        {
            this.transition = transition;
            this.doDispose = doDispose;
        }

        /// <inheritdoc/>
        public override void Execute()
        {
            this.screenContextManager.PopExecute(this.transition, this.doDispose);
        }
    }
}
