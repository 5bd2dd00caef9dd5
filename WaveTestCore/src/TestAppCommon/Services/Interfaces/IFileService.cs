/*
 * Asynchronously checks whether a named file exists and reads it as a string.
 */
using System;
using System.Threading.Tasks;

namespace TestAppCommon.Services.Interfaces
{
    public interface IFileService
    {
        Task<bool> CheckExistsAsync(String configFileName);

        Task<string> GetFileAsync(String configFileName);
    }
}
