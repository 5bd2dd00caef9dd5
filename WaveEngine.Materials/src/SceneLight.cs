namespace WaveEngine.Materials
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Managers;

    /// <summary>
    /// The lights the materials' plain shaders use: the scene's enabled lights, at most two
    /// directional, four point and two spot lights, each in a slot of the shader's uniforms
    /// Light0 to Light7 (Position, Direction, Color).
    /// </summary>
    internal static class SceneLight
    {
        /// <summary>
        /// The most lights of each kind, in the order directional, point, spot.
        /// </summary>
        private static readonly int[] MaxLights = { 2, 4, 2 };

        /// <summary>
        /// Gets the scene's lights into the eight slots; the slots left over stay zero, which
        /// lights nothing.
        /// </summary>
        /// <param name="renderManager">The render manager of the scene, or null.</param>
        /// <param name="light0">The first slot.</param>
        /// <param name="light1">The second slot.</param>
        /// <param name="light2">The third slot.</param>
        /// <param name="light3">The fourth slot.</param>
        /// <param name="light4">The fifth slot.</param>
        /// <param name="light5">The sixth slot.</param>
        /// <param name="light6">The seventh slot.</param>
        /// <param name="light7">The eighth slot.</param>
        public static void Get(RenderManager renderManager, out Light light0, out Light light1, out Light light2, out Light light3, out Light light4, out Light light5, out Light light6, out Light light7)
        {
            var slots = new Light[8];
            var counts = new int[3];
            int used = 0;
            foreach (var light in renderManager?.Lights.Where(l => l.IsLightEnabled) ?? Enumerable.Empty<LightProperties>())
            {
                int kind = light is DirectionalLightProperties ? 0 : light is PointLightProperties ? 1 : light is SpotLightProperties ? 2 : -1;
                if (kind >= 0 && counts[kind] < MaxLights[kind])
                {
                    counts[kind]++;
                    slots[used++] = Slot(light);
                }
            }

            light0 = slots[0];
            light1 = slots[1];
            light2 = slots[2];
            light3 = slots[3];
            light4 = slots[4];
            light5 = slots[5];
            light6 = slots[6];
            light7 = slots[7];
        }

        /// <summary>
        /// Gets the slot of a light.
        /// </summary>
        /// <param name="light">The light.</param>
        /// <returns>The slot.</returns>
        private static Light Slot(LightProperties light)
        {
            Vector4 color = light.Color.ToVector4();
            var point = light as PointLightProperties;
            var spot = light as SpotLightProperties;
            Vector3 direction = spot != null ? spot.Direction : (light as DirectionalLightProperties)?.Direction ?? Vector3.Zero;
            Vector3 position = point?.Position ?? spot?.Position ?? Vector3.Zero;
            float range = point?.LightRange ?? spot?.LightRange ?? 0;
            float cone = spot != null ? (float)Math.Cos(spot.LightConeAngle / 2) : -1;

            return new Light
            {
                Position = new Vector4(position.X, position.Y, position.Z, range),
                Direction = new Vector4(direction.X, direction.Y, direction.Z, cone),
                Color = new Vector4(color.X * light.Intensity, color.Y * light.Intensity, color.Z * light.Intensity, 1),
            };
        }

        /// <summary>
        /// A light as the shaders take it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Light
        {
            /// <summary>
            /// The position, and in W the range (zero for a directional light, which lights
            /// everywhere).
            /// </summary>
            public Vector4 Position;

            /// <summary>
            /// The direction the light shines to, and in W the cosine of half the spot's cone
            /// (-1 for a light without a cone).
            /// </summary>
            public Vector4 Direction;

            /// <summary>
            /// The colour times the intensity.
            /// </summary>
            public Vector4 Color;
        }
    }
}
