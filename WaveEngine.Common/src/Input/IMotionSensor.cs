/*
 * A startable sensor whose GetState returns a MotionState.
 */
using System;

namespace WaveEngine.Common.Input
{
    public interface IMotionSensor : ISensor, IDisposable
    {
        MotionState GetState();
    }
}
