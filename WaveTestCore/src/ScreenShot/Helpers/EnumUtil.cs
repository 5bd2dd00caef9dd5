/*
 * Lists every value of enum type T, typed as T rather than object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScreenShot.Helpers
{
    public static class EnumUtil
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
