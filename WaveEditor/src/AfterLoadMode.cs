/*
 * Enumerates four modes, None through OpenSolution, naming the step taken after a load.
 */
using WaveEngine.Common.Attributes;

namespace WaveEditor
{
    public enum AfterLoadMode
    {
        None,
        Simulate,
        BuildRun,
        OpenSolution,
    }
}
