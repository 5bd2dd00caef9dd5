/*
 * The listener form, registered rather than started, returning a GyroscopeState.
 */
using System;

namespace WaveEngine.Common.Input
{
    public interface IGyroscopeListener : IListener, IDisposable
    {
        GyroscopeState GetState();
    }
}
