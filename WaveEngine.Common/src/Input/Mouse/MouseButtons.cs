/*
 * Mouse buttons as single bits so that held buttons combine, for example Left | Right gives 5.
 * None is zero.
 */
using System;

namespace WaveEngine.Common.Input.Mouse
{
#pragma warning disable CA1714 // Flags enums should have plural names
    [Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 4,
        XButton1 = 8,
        XButton2 = 16
    }
#pragma warning restore CA1714 // Flags enums should have plural names
}
