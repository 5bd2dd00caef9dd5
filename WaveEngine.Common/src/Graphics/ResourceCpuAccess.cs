/*
 * Flags for CPU access to a resource, so Write | Read gives 3.
 */
using System;

namespace WaveEngine.Common.Graphics
{
    [Flags]
    public enum ResourceCpuAccess : byte
    {
        None = 0,
        Write = 1,
        Read = 2,
    }
}
