namespace WaveEngine.Common.Input
{
    /// <summary>
    /// State of a key or button. Zero is released, so a state that was never read reads as
    /// released.
    /// </summary>
    public enum ButtonState
    {
        /// <summary>
        /// Older name of <see cref="Released"/>, kept for code that still uses it.
        /// </summary>
        Release = 0,

        /// <summary>
        /// The button is up. Declared after its older name so that ToString gives "Released".
        /// </summary>
        Released = Release,

        /// <summary>
        /// The button is down. Declared before its older name so that ToString gives "Pressed".
        /// </summary>
        Pressed = 1,

        /// <summary>
        /// Older name of <see cref="Pressed"/>, kept for code that still uses it.
        /// </summary>
        Press = Pressed,
    }
}
