/*
 * String tokens naming the record, run and nightly run modes.
 */
namespace WaveTestCore.Enums
{
    public abstract class ExecutionMode
    {
        public const string Rec = "rec";
        public const string Run = "run";
        public const string RunNightly = "run_nightly";
    }
}
