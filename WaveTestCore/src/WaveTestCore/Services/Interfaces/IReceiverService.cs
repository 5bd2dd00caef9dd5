using System.Threading.Tasks;
using WaveTestCore.Messages.Interfaces;

namespace WaveTestCore.Services.Interfaces
{
    /// <summary>
    /// Receives an incomming message from the client (WaveTest)
    /// </summary>
    public interface IReceiverService
    {
        /// <summary>
        /// The flag tells the reader whether to report progress while reading.
        /// </summary>
        Task<IMessage> ReadMsg(bool reportProgress);
    }
}
