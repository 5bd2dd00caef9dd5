/*
 * Hands out one sensor per kind: accelerometer, compass, gyroscope and motion. The factory itself
 * is disposable.
 */
using System;

namespace WaveEngine.Common.Input
{
    public interface ISensorFactory : IDisposable
    {
        IAccelerometer GetAccelerometer();

        ICompass GetCompass();

        IGyroscope GetGyroscope();

        IMotionSensor GetMotion();
    }
}
