/*
 * A disposable source that is registered and unregistered, with Exist returning a bool.
 */
using System;

namespace WaveEngine.Common.Input
{
    public interface IListener : IDisposable
    {
        bool Exist();

        void Register();

        void Unregister();
    }
}
