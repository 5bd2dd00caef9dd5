using System;

namespace WaveEngine.Common.Input
{
    /// <summary>
    /// A startable sensor whose GetState returns a GyroscopeState.
    /// </summary>
    public interface IGyroscope : ISensor, IDisposable
    {
        GyroscopeState GetState();
    }
}
