/*
 * Base of the sensors: Start and Stop switch the sensor, and Started reads the result.
 */
using System;

namespace WaveEngine.Common.Input
{
    public interface ISensor : IDisposable
    {
        bool Exist();

        void Start();

        void Stop();

        bool Started { get; }
    }
}
