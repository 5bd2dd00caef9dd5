/*
 * Screen orientations as single bits so that several combine, for example Portrait | LandscapeLeft
 * gives 5. Default is zero and sets no orientation bit.
 */
using System;

namespace WaveEngine.Common.Input
{
#pragma warning disable CA1714 // Flags enums should have plural names
    [Flags]
    public enum DisplayOrientation
    {
        Default = 0,
        LandscapeLeft = 1,
        LandscapeRight = 2,
        Portrait = 4,
        /// <summary>
        /// Value 8 is a single bit.
        /// </summary>
        PortraitFlipped = 8
    }
#pragma warning restore CA1714 // Flags enums should have plural names
}
