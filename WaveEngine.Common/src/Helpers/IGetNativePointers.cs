/*
 * Exposes native handles by string key. GetNativePointer returns a bool and hands the pointer back
 * through its out parameter.
 */
using System;
using System.Collections.Generic;

namespace WaveEngine.Common.Helpers
{
    public interface IGetNativePointers
    {
        IEnumerable<string> AvailablePointerKeys { get; }

        bool GetNativePointer(string pointerKey, out IntPtr nativePointer);
    }
}
