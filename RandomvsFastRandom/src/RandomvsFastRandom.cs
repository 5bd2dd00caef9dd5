/*
 * Pairs each operation of a Random instance with the same call on a FastRandom instance as
 * BenchmarkDotNet benchmark methods, so each R_ result can be compared with its FR_ twin. Both
 * generators are built once per instance and reused by every call, so their state advances across
 * iterations.
 */
using BenchmarkDotNet.Attributes;
using WaveEngine.Framework.Services;
using WaveEngine.Common.Math;

namespace RandomvsFastRandom
{
    public class RandomvsFastRandom
    {
        private Random random;

        private FastRandom fastRandom;

        /// <summary>
        /// Both generators are created here rather than inside the benchmarks, so construction cost
        /// stays out of the measured methods.
        /// </summary>
        public RandomvsFastRandom()
        {
            this.random = new Random();
            this.fastRandom = new FastRandom();
        }

        /// <summary>
        /// Each benchmark returns its value so BenchmarkDotNet consumes it and the call cannot be
        /// dropped as dead code.
        /// </summary>
        [Benchmark]
        public double R_Next()
        {
            return this.random.Next();
        }

        [Benchmark]
        public double FR_Next()
        {
            return this.fastRandom.Next();
        }

        [Benchmark]
        public double R_NextDouble()
        {
            return this.random.NextDouble();
        }

        [Benchmark]
        public double FR_NextDouble()
        {
            return this.fastRandom.NextDouble();
        }

        [Benchmark]
        public int R_NextInt()
        {
            return this.random.NextInt();
        }

        [Benchmark]
        public int FR_NextInt()
        {
            return this.fastRandom.NextInt();
        }

        [Benchmark]
        public bool R_NextBool()
        {
            return this.random.NextBool();
        }

        [Benchmark]
        public bool FR_NextBool()
        {
            return this.fastRandom.NextBool();
        }

        [Benchmark]
        public float R_NextRotation()
        {
            return this.random.NextRotation();
        }

        [Benchmark]
        public float FR_NextRotation()
        {
            return this.fastRandom.NextRotation();
        }

        /// <summary>
        /// The geometric helpers return vectors from the same two generators, and each pair differs
        /// only in which generator is called.
        /// </summary>
        [Benchmark]
        public Vector2 R_InsideUnitCircle()
        {
            return this.random.InsideUnitCircle();
        }

        [Benchmark]
        public Vector2 FR_InsideUnitCircle()
        {
            return this.fastRandom.InsideUnitCircle();
        }

        /// <summary>
        /// OnUnitSphere and InUnitSphere are separate pairs, so each of the two sampling calls is
        /// timed on its own.
        /// </summary>
        [Benchmark]
        public Vector3 R_OnUnitSphere()
        {
            return this.random.OnUnitSphere();
        }

        [Benchmark]
        public Vector3 FR_OnUnitSphere()
        {
            return this.fastRandom.OnUnitSphere();
        }

        [Benchmark]
        public Vector3 R_InUnitSphere()
        {
            return this.random.InUnitSphere();
        }

        [Benchmark]
        public Vector3 FR_InUnitSphere()
        {
            return this.fastRandom.InUnitSphere();
        }
    }
}
