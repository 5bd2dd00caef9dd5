namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common;
    using WaveEngine.Common.Math;

    /// <summary>
    /// Fast random number service: a xorshift128 generator, with the same calls as
    /// <see cref="Random"/>.
    /// </summary>
    public class FastRandom : Service
    {
        /// <summary>
        /// Scales a 32-bit value to [0, 1).
        /// </summary>
        private const double RealUnitInt = 1.0 / (uint.MaxValue + 1.0);

        /// <summary>
        /// The generator state.
        /// </summary>
        private uint x, y, z, w;

        /// <summary>
        /// Initializes a new instance of the <see cref="FastRandom"/> class, seeded from the clock.
        /// </summary>
        public FastRandom()
        {
            // Any seed gives a valid state, because y, z and w are non-zero constants.
            this.x = (uint)Environment.TickCount;
            this.y = 842502087;
            this.z = 3579807591;
            this.w = 273326509;
        }

        /// <summary>
        /// Returns a non-negative random integer, less than <see cref="int.MaxValue"/>.
        /// </summary>
        /// <returns>A value in [0, int.MaxValue).</returns>
        public int Next()
        {
            return (int)(this.NextUInt() * RealUnitInt * int.MaxValue);
        }

        /// <summary>
        /// Returns a random integer within a range.
        /// </summary>
        /// <param name="minValue">The inclusive lower bound.</param>
        /// <param name="maxValue">The exclusive upper bound.</param>
        /// <returns>A value in [minValue, maxValue).</returns>
        public int Next(int minValue, int maxValue)
        {
            long range = (long)maxValue - minValue;
            return (int)(minValue + (long)(this.NextUInt() * RealUnitInt * range));
        }

        /// <summary>
        /// Returns a random number between 0.0 and 1.0.
        /// </summary>
        /// <returns>A value in [0, 1).</returns>
        public double NextDouble()
        {
            return this.NextUInt() * RealUnitInt;
        }

        /// <summary>
        /// Returns a random integer over the whole <see cref="int"/> range, negative values
        /// included.
        /// </summary>
        /// <returns>A value in [int.MinValue, int.MaxValue].</returns>
        public int NextInt()
        {
            return (int)this.NextUInt();
        }

        /// <summary>
        /// Returns a random boolean.
        /// </summary>
        /// <returns>True or false, with the same probability.</returns>
        public bool NextBool()
        {
            return (this.NextUInt() & 0x80000000) != 0;
        }

        /// <summary>
        /// Returns a random rotation angle in radians.
        /// </summary>
        /// <returns>A value in [0, 2π).</returns>
        public float NextRotation()
        {
            return (float)(this.NextDouble() * MathHelper.TwoPi);
        }

        /// <summary>
        /// Returns a random point inside the unit circle, evenly spread over its area.
        /// </summary>
        /// <returns>A point whose length is at most 1.</returns>
        public Vector2 InsideUnitCircle()
        {
            // The square root of the radius spreads the points evenly over the area.
            double radius = Math.Sqrt(this.NextDouble());
            double angle = this.NextDouble() * MathHelper.TwoPi;
            return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
        }

        /// <summary>
        /// Returns a random point on the surface of the unit sphere.
        /// </summary>
        /// <returns>A point of length 1.</returns>
        public Vector3 OnUnitSphere()
        {
            // A uniform height and a uniform angle give a uniform spread on the sphere.
            double z = (2 * this.NextDouble()) - 1;
            double angle = this.NextDouble() * MathHelper.TwoPi;
            double radius = Math.Sqrt(1 - (z * z));
            return new Vector3((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)), (float)z);
        }

        /// <summary>
        /// Returns a random point inside the unit sphere, evenly spread over its volume.
        /// </summary>
        /// <returns>A point whose length is at most 1.</returns>
        public Vector3 InUnitSphere()
        {
            // The cube root of the radius spreads the points evenly over the volume.
            float radius = (float)Math.Pow(this.NextDouble(), 1.0 / 3.0);
            return this.OnUnitSphere() * radius;
        }

        /// <summary>
        /// Advances the xorshift128 state and returns the next 32-bit value.
        /// </summary>
        /// <returns>The next value.</returns>
        private uint NextUInt()
        {
            uint t = this.x ^ (this.x << 11);
            this.x = this.y;
            this.y = this.z;
            this.z = this.w;
            return this.w = this.w ^ (this.w >> 19) ^ (t ^ (t >> 8));
        }
    }
}
