/*
 * Entry point that runs the random-number benchmarks under four jobs (legacy JIT x64, RyuJIT x64,
 * Mono and .NET Framework 4.8), added on top of the default configuration.
 */
using BenchmarkDotNet.Running;
using BenchmarkDotNet.Configs;
using BenchmarkDotNet.Jobs;
using BenchmarkDotNet.Diagnosers;
using BenchmarkDotNet.Environments;
using WaveEngine.Common.Math;

namespace RandomvsFastRandom
{
    class Program
    {
        static void Main(string[] args)
        {
            BenchmarkRunner.Run<RandomvsFastRandom>(
                ManualConfig.Create(DefaultConfig.Instance)
                .With(Job.LegacyJitX64)
                .With(Job.RyuJitX64)
                .With(Job.Default.WithRuntime(MonoRuntime.Default))
                .With(Job.Default.WithRuntime(ClrRuntime.Net48)));
        }
    }
}
