namespace TestAppCommon.Services.Interfaces
{
    using TestAppCommon.Helpers.Interfaces;
    using WaveTestCore.Messages.Interfaces;

    /// <summary>
    /// Contracts for Interface Isolation Service
    /// </summary>
    public interface IIsolatedService
    {
        /// <summary>
        /// Creates the message processor in new domain.
        /// </summary>
        /// <returns>An <see cref="IIsolatedActionRunner"/></returns>
        IIsolatedActionRunner CreateNewDomain();

        /// <summary>
        /// Isolates the message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <returns>An <see cref="IMessage"/></returns>
        IMessage IsolateMsg(IMessage msg);

        /// <summary>
        /// Uns the isolate result message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <returns>An <see cref="IMessage"/></returns>
        IMessage UnIsolateResultMsg(IMessage msg);
    }
}
