using System.Threading.Tasks;
using WaveTestCore.Messages.Interfaces;

namespace WaveTestCore.Services.Interfaces
{
    /// <summary>
    /// Sends a new message to the client (WaveTest)
    /// </summary>
    public interface ISenderService
    {
        /// <summary>
        /// Sends a new message to the client
        /// </summary>
        /// <returns>The message.</returns>
        /// <param name="message">Message.</param>
        /// <typeparam name="T">Client message type</typeparam>
        Task SendMsg<T>(T message) where T: IMessage;

        /// <summary>
        /// Ends sending; call it after the last message.
        /// </summary>
        Task Close();
    }
}
