using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;
using VertexFormats = WaveEngine.Common.Graphics.VertexFormats;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Component that provides the properties of a point light: a light that shines in every
    /// direction from its position, up to its range.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class PointLightProperties : LightProperties
    {
        /// <summary>
        /// The default light range.
        /// </summary>
        private const float DefaultLightRange = 10f;

        /// <summary>
        /// The unit sphere shared by all point lights, created on first access.
        /// </summary>
        private static Mesh sphereMesh;

        /// <summary>
        /// The bounding sphere of the light.
        /// </summary>
        public BoundingSphere BoundingSphere;

        /// <summary>
        /// The light range.
        /// </summary>
        [DataMember]
        private float lightRange;

        /// <summary>
        /// Gets or sets the light range; the bounding sphere takes it as radius.
        /// </summary>
        public float LightRange
        {
            get
            {
                return this.lightRange;
            }

            set
            {
                this.lightRange = this.BoundingSphere.Radius = value;
            }
        }

        /// <summary>
        /// Gets the light position, and moves the bounding sphere to it.
        /// </summary>
        [DontRenderProperty]
        public Vector3 Position
        {
            get
            {
                Vector3 position = this.transform.Position;
                this.BoundingSphere.Center = position;
                return position;
            }
        }

        /// <summary>
        /// Gets the volume mesh: a sphere of radius 1.
        /// </summary>
        protected internal override Mesh MeshVolume
        {
            get
            {
                if (sphereMesh == null)
                {
                    sphereMesh = CreateSphere(1, 16);
                }

                return sphereMesh;
            }
        }

        /// <summary>
        /// Checks whether the light sphere meets the frustum of a camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>True if the sphere meets the frustum.</returns>
        public override bool CameraFrustumIntersection(Camera camera)
        {
            this.BoundingSphere.Center = this.transform.Position;
            return camera.BoundingFrustum.Intersects(this.BoundingSphere);
        }

        /// <summary>
        /// Draws the light sphere.
        /// </summary>
        public override void Draw()
        {
            Camera camera = this.RenderManager.CurrentDrawingCamera;
            Vector3 position = this.Position;

            // With the camera inside the sphere its front faces are behind the near plane, so the
            // back faces are drawn instead.
            if (camera.BoundingFrustum.Near.Intersects(this.BoundingSphere) == PlaneIntersectionType.Intersecting)
            {
                this.RenderManager.GraphicsDevice.RenderState.RasterizerState.CullMode = CullMode.CullClockwiseFace;
            }
            else
            {
                this.RenderManager.GraphicsDevice.RenderState.RasterizerState.CullMode = CullMode.CullCounterClockwiseFace;
            }

            this.RenderManager.GraphicsDevice.ApplyRenderState();

            var material = this.lightMaterial;
            material.Technique = LPPLightingMaterial.Techniques.PointLight;

            // The unit sphere is scaled to the range and moved to the light.
            material.Matrices.World = Matrix.CreateScale(new Vector3(this.lightRange)) * Matrix.CreateTranslation(position);
            material.Light.Color = this.colorVector;
            material.Light.Position = position;
            material.Light.LightRange = this.lightRange;
            material.Light.Intensity = this.Intensity;

            material.Apply(this.RenderManager);
            this.RenderManager.GraphicsDevice.DrawVertexBuffer(
                this.MeshVolume.NumVertices,
                this.MeshVolume.NumPrimitives,
                this.MeshVolume.PrimitiveType,
                this.MeshVolume.VertexBuffer,
                this.MeshVolume.VertexOffset,
                this.MeshVolume.IndexBuffer,
                this.MeshVolume.IndexOffset);
        }

        /// <summary>
        /// Creates a sphere mesh centered at the origin, bound to the device.
        /// </summary>
        /// <param name="radius">The radius.</param>
        /// <param name="tessellation">The number of rings; the segments are twice as many.</param>
        /// <returns>The sphere mesh.</returns>
        public static Mesh CreateSphere(float radius, int tessellation)
        {
            if (tessellation < 3)
            {
                throw new ArgumentOutOfRangeException("tessellation");
            }

            int verticalSegments = tessellation;
            int horizontalSegments = tessellation * 2;
            var vertices = new List<VertexFormats.VertexPosition>();
            var indices = new List<ushort>();

            // Rings from the south pole to the north pole; the seam vertex is repeated.
            for (int i = 0; i <= verticalSegments; i++)
            {
                float latitude = ((i * MathHelper.Pi) / verticalSegments) - MathHelper.PiOver2;
                float dy = (float)Math.Sin(latitude);
                float dxz = (float)Math.Cos(latitude);

                for (int j = 0; j <= horizontalSegments; j++)
                {
                    float longitude = (j * MathHelper.TwoPi) / horizontalSegments;
                    float dx = (float)Math.Sin(longitude) * dxz;
                    float dz = (float)Math.Cos(longitude) * dxz;
                    vertices.Add(new VertexFormats.VertexPosition(new Vector3(dx, dy, dz) * radius));
                }
            }

            int stride = horizontalSegments + 1;
            for (int i = 0; i < verticalSegments; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    int nextI = i + 1;
                    int nextJ = j + 1;

                    indices.Add((ushort)((i * stride) + j));
                    indices.Add((ushort)((nextI * stride) + j));
                    indices.Add((ushort)((i * stride) + nextJ));

                    indices.Add((ushort)((i * stride) + nextJ));
                    indices.Add((ushort)((nextI * stride) + j));
                    indices.Add((ushort)((nextI * stride) + nextJ));
                }
            }

            VertexBuffer vertexBuffer = new VertexBuffer(VertexFormats.VertexPosition.VertexFormat);
            vertexBuffer.SetData(vertices.ToArray(), vertices.Count);
            IndexBuffer indexBuffer = new IndexBuffer(indices.ToArray());

            WaveServices.GraphicsDevice.BindVertexBuffer(vertexBuffer);
            WaveServices.GraphicsDevice.BindIndexBuffer(indexBuffer);

            return new Mesh(0, vertices.Count, 0, indices.Count / 3, vertexBuffer, indexBuffer, PrimitiveType.TriangleList);
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.LightRange = PointLightProperties.DefaultLightRange;
        }
    }
}
