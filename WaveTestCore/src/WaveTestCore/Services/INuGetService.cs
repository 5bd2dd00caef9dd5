/*
 * Restores or updates a project's Wave NuGet packages, returning success, and cleans backups.
 */
using System.Threading.Tasks;

namespace WaveTestCore.Services
{
    public interface INuGetService
    {
        Task<bool> Restore(string csprojPath);

        Task<bool> UpdateWaveNugets(string csprojPath, bool nightly);

        void CleanBackups(string projectPath);
    }
}
