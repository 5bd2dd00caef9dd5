/*
 * Opens and closes an asynchronous connection to a given address and port.
 */
using System.Threading.Tasks;

namespace WaveTestCore.Services.Interfaces
{
    public interface IConnectionService
    {
        Task Connect(string ip, int port);

        Task Disconnect();
    }
}
