/*
 * Holds an integer exit code together with an output string.
 */
namespace WaveEditor.Core.Shared.Helpers
{
    public struct ProcessResult
    {
        public int ExitCode;
        public string Output;
    }
}
