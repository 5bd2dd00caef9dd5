/*
 * A startable sensor whose GetState returns an AccelerometerState.
 */
using System;

namespace WaveEngine.Common.Input
{
    public interface IAccelerometer : ISensor, IDisposable
    {
        AccelerometerState GetState();
    }
}
