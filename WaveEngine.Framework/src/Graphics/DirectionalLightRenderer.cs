/*
 * Adds a debug line for a directional light. Draw and Dispose are empty, so the only output is the
 * line from DrawDebugLines, taken from the required transform and light properties.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Renderize a [DirectionalLight]
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class DirectionalLightRenderer : Drawable3D
    {
        /// <summary>
        /// A static counter shared by all instances. It is appended to the base name, so each
        /// renderer built gets a different name.
        /// </summary>
        private static int instances = 0;

        [RequiredComponent]
        public Transform3D Transform3D;

        [RequiredComponent]
        public DirectionalLightProperties DirectionalLightProperties;

        public DirectionalLightRenderer()
            : base("DirectionalLightRenderer" + instances++)
        {
        }

        public override void Draw(System.TimeSpan gameTime)
        {
        }

        protected internal override void Dispose(bool disposing)
        {
        }

        protected override void DrawDebugLines()
        {
            Vector3 origin = this.Transform3D.Position;
            Vector3 direction = this.DirectionalLightProperties.Direction * 4.0f;
            Color color = this.DirectionalLightProperties.Color;
            Vector3 end = origin + direction;
            Vector3 start = origin - direction;
            this.RenderManager.LineBatch3D.DrawLine(ref end, ref start, ref color);
        }
    }
}
