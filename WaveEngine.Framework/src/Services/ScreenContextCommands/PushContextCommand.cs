namespace WaveEngine.Framework.Services.ScreenContextCommands
{
    /// <summary>
    /// Pushes a context on top of the stack.
    /// </summary>
    internal class PushContextCommand : ScreenContextManagerCommand
    {
        private ScreenContext nextContext;
        private ScreenTransition transition;

        /// <summary>
        /// Initializes a new instance of the <see cref="PushContextCommand"/> class.
        /// </summary>
        /// <param name="nextContext">The next context.</param>
        /// <param name="transition">The transition, or null.</param>
        /// <param name="screenContextManager">The manager.</param>
        public PushContextCommand(ScreenContext nextContext, ScreenTransition transition, ScreenContextManager screenContextManager)
            : base(screenContextManager)
        {
            this.nextContext = nextContext;
            this.transition = transition;
        }

        /// <inheritdoc/>
        public override void Execute()
        {
            this.screenContextManager.PushExecute(this.nextContext, this.transition);
        }
    }
}
