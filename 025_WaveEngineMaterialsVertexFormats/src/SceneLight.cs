namespace WaveEngine.Materials
{
    using System.Linq;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Managers;

    /// <summary>
    /// The light the materials' plain shaders use: the scene's first enabled directional light.
    /// </summary>
    internal static class SceneLight
    {
        /// <summary>
        /// Gets the direction and the colour (times the intensity) of the light; both zero when
        /// the scene has none.
        /// </summary>
        /// <param name="renderManager">The render manager of the scene, or null.</param>
        /// <param name="direction">The direction the light shines to.</param>
        /// <param name="color">The colour times the intensity.</param>
        public static void Get(RenderManager renderManager, out Vector4 direction, out Vector4 color)
        {
            var light = renderManager?.Lights.OfType<DirectionalLightProperties>().FirstOrDefault(l => l.IsLightEnabled);
            direction = default(Vector4);
            color = default(Vector4);
            if (light != null)
            {
                Vector3 lightDirection = light.Direction;
                Vector4 lightColor = light.Color.ToVector4();
                direction = new Vector4(lightDirection.X, lightDirection.Y, lightDirection.Z, 0);
                color = new Vector4(lightColor.X * light.Intensity, lightColor.Y * light.Intensity, lightColor.Z * light.Intensity, 1);
            }
        }
    }
}
