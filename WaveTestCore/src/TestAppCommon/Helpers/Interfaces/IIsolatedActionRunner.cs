namespace TestAppCommon.Helpers.Interfaces
{
    using System;
    using WaveTestCore.Messages.Interfaces;

    /// <summary>
    /// Contracts for Isolated Action Runner class
    /// </summary>
    public interface IIsolatedActionRunner : IDisposable
    {
        /// <summary>
        /// Dos the action isolated.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <returns>and <see cref="IMessage"/></returns>
        IMessage DoActionIsolated(IMessage msg);
    }
}
