/*
 * Runs every BenchmarkDotNet method of RandomvsFastRandom once by reflection and checks the value
 * it returns against the range of the call it times. The expected call is the part of the method
 * name after the first underscore. Each prefix group of eight therefore maps onto the same eight
 * cases of the switch.
 */
using System.Linq;
using System.Reflection;
using BenchmarkDotNet.Attributes;
using WaveEngine.Common.Math;
using Xunit;

namespace WaveEngine.Tests.Benchmark
{
    /// <summary>
    /// Calls each benchmark method once, as BenchmarkDotNet finds them, and checks the result
    /// against the range of the generator call it times.
    /// </summary>
    public class RandomvsFastRandomTests
    {
        [Fact]
        public void EachBenchmarkReturnsAValueInItsGeneratorsRange()
        {
            var benchmarks = new RandomvsFastRandom.RandomvsFastRandom();
            var methods = typeof(RandomvsFastRandom.RandomvsFastRandom).GetMethods()
                .Where(m => m.IsDefined(typeof(BenchmarkAttribute)))
                .ToList();

            // There must be sixteen benchmarks, eight of them prefixed R_, so a new or renamed
            // benchmark fails here before its range is checked.
            Assert.Equal(16, methods.Count);
            Assert.Equal(8, methods.Count(m => m.Name.StartsWith("R_")));
            foreach (MethodInfo method in methods)
            {
                object result = method.Invoke(benchmarks, null);
                // For example, R_NextDouble gives NextDouble, while a name with no underscore
                // keeps its whole name because IndexOf returns -1.
                string call = method.Name.Substring(method.Name.IndexOf('_') + 1);
                switch (call)
                {
                    case "Next":
                        var next = (double)result;
                        // The result is boxed as a double, and it must be a whole number in [0,
                        // int.MaxValue).
                        Assert.True(next >= 0 && next < int.MaxValue && next == System.Math.Floor(next), method.Name);
                        break;
                    case "NextDouble":
                        Assert.InRange((double)result, 0.0, 0.9999999999);
                        break;
                    case "NextInt":
                        Assert.IsType<int>(result);
                        break;
                    case "NextBool":
                        Assert.IsType<bool>(result);
                        break;
                    case "NextRotation":
                        Assert.InRange((float)result, 0f, MathHelper.TwoPi);
                        break;
                    case "InsideUnitCircle":
                        Assert.InRange(((Vector2)result).Length(), 0f, 1.0001f);
                        break;
                    case "OnUnitSphere":
                        Assert.InRange(((Vector3)result).Length(), 0.9999f, 1.0001f);
                        break;
                    case "InUnitSphere":
                        Assert.InRange(((Vector3)result).Length(), 0f, 1.0001f);
                        break;
                    // A benchmark whose call has no case fails the test instead of passing
                    // unchecked.
                    default:
                        Assert.Fail("No range for " + method.Name);
                        break;
                }
            }
        }
    }
}
