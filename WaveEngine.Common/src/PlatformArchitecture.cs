/*
 * Lists processor architectures; Unsupported is zero, so it is the enum's default value.
 */
namespace WaveEngine.Common
{
    public enum PlatformArchitecture
    {
        Unsupported = 0,
        ARM = 1,
        X86 = 2,
        X64 = 3
    }
}
