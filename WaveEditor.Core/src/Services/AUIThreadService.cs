using System;

namespace WaveEditor.Core.Services
{
    /// <summary>
    /// Base class to run code in the UI Thread.
    /// </summary>
    public abstract class AUIThreadService
    {
        /// <summary>
        /// Invokes the actions in the UI Thread.  
        /// </summary>
        /// <param name="action">The action to run.</param>
        public abstract void Invoke(Action action);
    }
}
