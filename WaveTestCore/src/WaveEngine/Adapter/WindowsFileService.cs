/*
 * Local disk file access wrapped in completed tasks. The work runs synchronously on the caller's
 * thread, and any exception is thrown before a task is returned.
 */
using System.IO;
using System.Threading.Tasks;
using TestAppCommon.Services.Interfaces;

namespace WaveEngine.Adapter
{
    public class WindowsFileService : IFileService
    {
        public Task<bool> CheckExistsAsync(string configFileName)
        {
            return Task.FromResult(File.Exists(configFileName));
        }

        public Task<string> GetFileAsync(string configFileName)
        {
            return Task.FromResult(File.ReadAllText(configFileName));
        }
    }
}
