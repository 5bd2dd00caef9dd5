using System;

namespace WaveEngine.Common.Input
{
    /// <summary>
    /// Flags, so a test can combine states, for example Pressed | Pressing for "held down".
    /// </summary>
    [Flags]
    public enum ButtonState
    {
        /// <summary>
        /// Zero means no state has been read yet.
        /// </summary>
        Undefined = 0,
        Released = 1,
        Pressing = 2,
        Pressed = 4,
        Releasing = 8
    }
}
