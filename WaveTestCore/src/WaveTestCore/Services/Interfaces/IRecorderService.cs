using System.Threading.Tasks;
using WaveEngine.Common.Graphics;
using WaveTestCore.Messages;
using WaveTestCore.Model;

namespace WaveTestCore.Services.Interfaces
{
    /// <summary>
    /// Executes all the test scenes
    /// </summary>
    public interface IRecorderService
    {
        /// <summary>
        /// Executes the selected test
        /// </summary>
        /// <returns>The rec.</returns>
        Task<RecResultMessage> DoRec(RecMessage msg);
    }
}
