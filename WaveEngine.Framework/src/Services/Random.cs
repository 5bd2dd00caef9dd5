namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common;
    using WaveEngine.Common.Math;

    /// <summary>
    /// Random number service built on <see cref="System.Random"/>.
    /// </summary>
    public class Random : Service
    {
        /// <summary>
        /// The wrapped generator.
        /// </summary>
        private System.Random random;

        /// <summary>
        /// Initializes a new instance of the <see cref="Random"/> class, seeded from the clock.
        /// </summary>
        public Random()
        {
            this.random = new System.Random();
        }

        /// <summary>
        /// Returns a non-negative random integer, less than <see cref="int.MaxValue"/>.
        /// </summary>
        /// <returns>A value in [0, int.MaxValue).</returns>
        public int Next()
        {
            return this.random.Next();
        }

        /// <summary>
        /// Returns a random integer within a range.
        /// </summary>
        /// <param name="minValue">The inclusive lower bound.</param>
        /// <param name="maxValue">The exclusive upper bound.</param>
        /// <returns>A value in [minValue, maxValue).</returns>
        public int Next(int minValue, int maxValue)
        {
            return this.random.Next(minValue, maxValue);
        }

        /// <summary>
        /// Returns a random number between 0.0 and 1.0.
        /// </summary>
        /// <returns>A value in [0, 1).</returns>
        public double NextDouble()
        {
            return this.random.NextDouble();
        }

        /// <summary>
        /// Returns a random integer over the whole <see cref="int"/> range, negative values
        /// included.
        /// </summary>
        /// <returns>A value in [int.MinValue, int.MaxValue].</returns>
        public int NextInt()
        {
            byte[] bytes = new byte[4];
            this.random.NextBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Returns a random boolean.
        /// </summary>
        /// <returns>True or false, with the same probability.</returns>
        public bool NextBool()
        {
            return this.random.Next(2) == 1;
        }

        /// <summary>
        /// Returns a random rotation angle in radians.
        /// </summary>
        /// <returns>A value in [0, 2π).</returns>
        public float NextRotation()
        {
            return (float)(this.random.NextDouble() * MathHelper.TwoPi);
        }

        /// <summary>
        /// Returns a random point inside the unit circle, evenly spread over its area.
        /// </summary>
        /// <returns>A point whose length is at most 1.</returns>
        public Vector2 InsideUnitCircle()
        {
            // The square root of the radius spreads the points evenly over the area.
            double radius = Math.Sqrt(this.random.NextDouble());
            double angle = this.random.NextDouble() * MathHelper.TwoPi;
            return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
        }

        /// <summary>
        /// Returns a random point on the surface of the unit sphere.
        /// </summary>
        /// <returns>A point of length 1.</returns>
        public Vector3 OnUnitSphere()
        {
            // A uniform height and a uniform angle give a uniform spread on the sphere.
            double z = (2 * this.random.NextDouble()) - 1;
            double angle = this.random.NextDouble() * MathHelper.TwoPi;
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
            float radius = (float)Math.Pow(this.random.NextDouble(), 1.0 / 3.0);
            return this.OnUnitSphere() * radius;
        }
    }
}
