namespace WaveEngine.Framework.Services.ScreenContextCommands
{
    /// <summary>
    /// Replaces every context on the stack by a new one.
    /// </summary>
    internal class ToContextCommand : ScreenContextManagerCommand
    {
        private ScreenContext nextContext;
        private ScreenTransition transition;
        private bool doDispose;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToContextCommand"/> class.
        /// </summary>
        /// <param name="nextContext">The next context.</param>
        /// <param name="transition">The transition, or null.</param>
        /// <param name="screenContextManager">The manager.</param>
        /// <param name="doDispose">Whether the old contexts are disposed at the end of the transition.</param>
        public ToContextCommand(ScreenContext nextContext, ScreenTransition transition, ScreenContextManager screenContextManager, bool doDispose)
            : base(screenContextManager)
        {
            this.nextContext = nextContext;
            this.transition = transition;
            this.doDispose = doDispose;
        }

        /// <inheritdoc/>
        public override void Execute()
        {
            this.screenContextManager.ToExecute(this.nextContext, this.transition, this.doDispose);
        }
    }
}
