/*
 * The listener form, registered rather than started, returning a CompassState.
 */
using System;

namespace WaveEngine.Common.Input
{
    public interface ICompassListener : IListener, IDisposable
    {
        CompassState GetState();
    }
}
