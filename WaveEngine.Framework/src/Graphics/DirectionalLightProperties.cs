/*
 * Turns the owning entity's world transform into a normalized light direction and draws the light
 * as a unit quad through the light material. Initialize chooses an orthographic matrix for the
 * graphics adapter type. Draw sets back-face culling, fills the material with technique, matrix,
 * color, direction and intensity, applies it, and draws the quad returned by MeshVolume. The quad
 * is a static mesh created on first use, so every instance shares it, and creating it needs
 * WaveServices.GraphicsDevice to be available.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;
using VertexFormats = WaveEngine.Common.Graphics.VertexFormats;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Component that provides the basic properties of a DirectionalLight.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class DirectionalLightProperties : LightProperties
    {
        #region Fields
        private static Mesh quad;
        private Matrix localWorld;
        #endregion

        protected override void DefaultValues()
        {
            base.DefaultValues();
        }

        protected override void Initialize()
        {
            base.Initialize();
            if (WaveServices.Platform.AdapterType == AdapterType.DirectX)
            {
                // The quad covers 0..1 in X and Y, so this matrix maps it onto the whole clip
                // square. The bottom and top arguments are swapped compared with the other branch,
                // so quad y = 0 maps to the top edge on DirectX and to the bottom edge on other
                // adapters.
                this.localWorld = Matrix.CreateOrthographicOffCenter(0, 1, 1, 0, 0, -1);
            }
            else
            {
                this.localWorld = Matrix.CreateOrthographicOffCenter(0, 1, 0, 1, 0, -1);
            }
        }

        protected internal override Mesh MeshVolume
        {
            get
            {
                // The mesh is static, so the first instance to read MeshVolume builds it and later
                // instances reuse the same buffers.
                if (quad == null)
                {
                    quad = CreateQuad();
                }

                return quad;
            }
        }

        [DontRenderProperty]
        public Vector3 Direction
        {
            get
            {
                // Until the component is initialized this returns Vector3.Zero instead of reading
                // the transform. Draw and DirectionalLightRenderer read this value too.
                if (this.isInitialized)
                {
                    // Normalizing means a scaled transform still gives a unit direction. For
                    // example, a Down vector of (0, -3, 0) becomes (0, -1, 0).
                    return Vector3.Normalize(this.transform.WorldTransform.Down);
                }

                return Vector3.Zero;
            }
        }

        /// <summary>
        /// Checks whether the light intersects the camera frustum.
        /// </summary>
        /// <param name="camera">The camera</param>
        /// <returns>Always true</returns>
        public override bool CameraFrustumIntersection(Camera camera)
        {
            // The light is drawn as a screen quad rather than a bounded volume, so no camera culls
            // it.
            return true;
        }

        /// <summary>
        /// Draws the light volume .
        /// </summary>
        public override void Draw()
        {
            // The rasterizer state is set and applied on the device before the material is
            // applied, so the quad is drawn with back faces culled.
            this.RenderManager.GraphicsDevice.RenderState.RasterizerState = RasterizerStates.CullBack;
            this.RenderManager.GraphicsDevice.ApplyRenderState();

            var material = this.lightMaterial;
            material.Technique = LPPLightingMaterial.Techniques.DirectionalLight;
            // Only the local orthographic matrix is used, with no camera view or projection, so
            // the quad stays fixed to the viewport wherever the camera looks.
            material.Matrices.WorldViewProj = this.localWorld;
            material.Light.Color = this.colorVector;
            material.Light.Direction = this.Direction;
            material.Light.Intensity = this.Intensity;

            this.lightMaterial.Apply(this.RenderManager);
            this.RenderManager.GraphicsDevice.DrawVertexBuffer(
                this.MeshVolume.NumVertices,
                this.MeshVolume.NumPrimitives,
                this.MeshVolume.PrimitiveType,
                this.MeshVolume.VertexBuffer,
                this.MeshVolume.VertexOffset,
                this.MeshVolume.IndexBuffer);
        }

        /// <summary>
        /// Create a quad
        /// </summary>
        /// <returns>The quad mesh</returns>
        public static Mesh CreateQuad()
        {
            GraphicsDevice device = WaveServices.GraphicsDevice;

            // Corners (0,0), (1,0), (1,1), (0,1) in the z = 0 plane. The two triangles 0-1-2 and
            // 2-3-0 share the diagonal from corner 0 to corner 2.
            VertexFormats.VertexPosition[] vertices = new VertexFormats.VertexPosition[4];
            vertices[0].Position = new Vector3(0, 0, 0);
            vertices[1].Position = new Vector3(1, 0, 0);
            vertices[2].Position = new Vector3(1, 1, 0);
            vertices[3].Position = new Vector3(0, 1, 0);
            VertexBuffer vertexBuffer = new VertexBuffer(VertexFormats.VertexPosition.VertexFormat);
            vertexBuffer.SetData(vertices, 4);
            ushort[] indices = new ushort[6];
            //First triangle
            indices[0] = 0;
            indices[1] = 1;
            indices[2] = 2;
            //Second triangle
            indices[3] = 2;
            indices[4] = 3;
            indices[5] = 0;
            IndexBuffer indexBuffer = new IndexBuffer(indices);

            // The buffers are bound on the device when the quad is created, so Draw can use them
            // right away.
            device.BindVertexBuffer(vertexBuffer);
            device.BindIndexBuffer(indexBuffer);

            // Four vertices and two triangles from offset 0, which matches the six indices above.
            // SpotLightProperties.CreateCone builds its mesh with the same argument order.
            return new Mesh(0, 4, 0, 2, vertexBuffer, indexBuffer, PrimitiveType.TriangleList);
        }
    }
}
