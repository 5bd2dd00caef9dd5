/*
 * Holds a spot light's range and cone angle and draws its lighting with a cone volume mesh through
 * the light material. The cone has unit height and diameter, is built on first MeshVolume access,
 * and is shared by every instance. Draw scales it from range and cone angle, rotates it by the
 * orientation, moves it to the position, and passes position, direction, range, intensity and the
 * cosine of the half angle to the material. A bounding sphere follows the range as its radius and
 * the transform position as its center. It is used for the frustum test and to choose which
 * winding to cull.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Services;
using VertexFormats = WaveEngine.Common.Graphics.VertexFormats;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Component that provides the basic properties of a SpotLight.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class SpotLightProperties : LightProperties
    {
        #region Default Values
        /// <summary>
        /// The range in world units that DefaultValues assigns, which also sizes the bounding
        /// sphere.
        /// </summary>
        private const float DefaultLightRange = 20f;
        #endregion Default Values

        #region Fields
        // Light range
        [DataMember]
        private float lightRange;

        // local cone angle
        [DataMember]
        private float lightConeAngle;

        // Bounding volumes
        public BoundingSphere BoundingSphere;
        public BoundingFrustum BoundingFrustum;

        // Volume mesh
        private static Mesh spotLightMesh = null;
        #endregion

        /// <summary>
        /// Gets or sets the light cone angle
        /// </summary>
        /// <value>
        /// The light cone angle
        /// </value>
        /// <exception cref="System.ArgumentOutOfRangeException">Angle must be between 0º and 180º</exception>
        [RenderPropertyAsSlider(0.01745f, 3.12414f, 0.001f)] // 1 - 179 degrees
        public float LightConeAngle
        {
            get
            {
                return this.lightConeAngle;
            }

            set
            {
                // Both ends are excluded, so 0 and π radians (180°) throw. The slider limits match
                // about 1° and 179° in radians.
                if (value <= 0 || value >= MathHelper.Pi)
                {
                    throw new ArgumentOutOfRangeException("LightConeAngle value must be between 0º and 180º");
                }

                this.lightConeAngle = value;
            }
        }

        protected internal override Mesh MeshVolume
        {
            get
            {
                if (spotLightMesh == null)
                {
                    spotLightMesh = CreateCone(1, 1, 16);
                }

                return spotLightMesh;
            }
        }

        /// <summary>
        /// Gets or sets the light range.
        /// </summary>
        /// <value>
        /// The light range.
        /// </value>
        public float LightRange
        {
            get
            {
                return this.lightRange;
            }

            set
            {
                // The bounding sphere's radius follows the range through this setter. For example,
                // a range of 20 gives a culling sphere of radius 20.
                this.lightRange = this.BoundingSphere.Radius = value;
            }
        }

        public Vector3 Direction
        {
            get
            {
                // Local down turned by the orientation. With no rotation, this is (0, -1, 0).
                Vector3 direction = Vector3.Down;
                Quaternion orientation = this.transform.Orientation;
                Vector3.Transform(ref direction, ref orientation, out direction);
                return direction;
            }
        }

        [DontRenderProperty]
        public Vector3 Position
        {
            get
            {
                Vector3 position = this.transform.Position;

                // Sync bounding volume
                this.BoundingSphere.Center = position;
                return position;
            }
        }

        /// <summary>
        /// Set default values
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            // π/4 is the full cone angle, so each side of the axis covers 22.5°.
            this.LightConeAngle = MathHelper.PiOver4; // 45º
            this.LightRange = SpotLightProperties.DefaultLightRange;
        }

        /// <summary>
        /// Checks whether the light intersects the camera frustum.
        /// </summary>
        /// <param name="camera">The camera</param>
        /// <returns>True if the light bounding sphere intersects the camera frustum</returns>
        public override bool CameraFrustumIntersection(Camera camera)
        {
            // The center is refreshed first because the transform may have moved since the sphere
            // was last updated.
            this.BoundingSphere.Center = this.transform.Position;
            return camera.BoundingFrustum.Intersects(this.BoundingSphere);
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        public override void Draw()
        {
            Camera camera = this.RenderManager.CurrentDrawingCamera;

            // If the camera's near plane cuts the bounding sphere, the cone's nearer faces may be
            // clipped. The culled winding is then switched from counterclockwise to clockwise
            // faces, so the other side of the cone is drawn.
            if (camera.BoundingFrustum.Near.Intersects(BoundingSphere) == PlaneIntersectionType.Intersecting)
            {
                this.RenderManager.GraphicsDevice.RenderState.RasterizerState.CullMode = CullMode.CullClockwiseFace;
            }
            else
            {
                this.RenderManager.GraphicsDevice.RenderState.RasterizerState.CullMode = CullMode.CullCounterClockwiseFace;
            }

            this.RenderManager.GraphicsDevice.ApplyRenderState();

            this.lightMaterial.Technique = LPPLightingMaterial.Techniques.SpotLight;

            // This is the base diameter, because the unit mesh has diameter 1. For example, a 45°
            // angle and range 20 give tan(22.5°) × 20 ≈ 8.28 as the base radius, so this value is
            // ≈ 16.57.
            float radius = (float)(Math.Tan(this.lightConeAngle / 2.0f) * this.lightRange * 2);

            Matrix translationMatrix, rotationYX, scaleMatrix;
            Vector3 spotLightDirection = this.transform.Position;
            Quaternion lightOrientation = this.transform.Orientation;
            // The mesh is 1 unit tall, with its base at y = -0.5. Scaling Y by twice the range
            // puts the base one range away from the origin.
            scaleMatrix = Matrix.CreateScale(new Vector3(radius, this.lightRange * 2.0f, radius));
            Matrix.CreateTranslation(ref spotLightDirection, out translationMatrix);
            Matrix.CreateFromQuaternion(ref lightOrientation, out rotationYX);
            // The multiplies build scale × rotation × translation: the cone is sized first, then
            // turned, then moved to the transform position held in spotLightDirection.
            Matrix.Multiply(ref rotationYX, ref translationMatrix, out translationMatrix);
            Matrix.Multiply(ref scaleMatrix, ref translationMatrix, out translationMatrix);

            var material = this.lightMaterial;
            material.Matrices.World = translationMatrix;
            material.Light.Direction = this.Direction;
            material.Light.Color = this.colorVector;
            material.Light.LightRange = this.LightRange;
            material.Light.Position = this.Position;
            // The material receives the cosine of the half angle. For example, 45° gives cos 22.5°
            // ≈ 0.924.
            material.Light.ConeAngle = (float)Math.Cos(this.LightConeAngle / 2.0f);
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

        public static Mesh CreateCone(float height, float diameter, int tessellation)
        {
            // Fewer than three segments cannot enclose a base, so such a value throws.
            if (tessellation < 3)
            {
                throw new ArgumentOutOfRangeException("tessellation");
            }

            var vertices = new System.Collections.Generic.List<VertexFormats.VertexPosition>();
            var indices = new System.Collections.Generic.List<ushort>();

            // Vertex 0 sits at the origin and the ring sits at y = -height/2. With height 1, the
            // ring is at y = -0.5.
            height /= 2;

            float radius = diameter / 2;

            // Start with a single vertex at the bottom of the cone.
            vertices.Add(new VertexFormats.VertexPosition(Vector3.Zero));
            // Create a ring of triangles around the outside of the cone.
            for (int i = 0; i <= tessellation; i++)
            {
                // The loop runs tessellation + 1 times, so the last ring vertex repeats the first
                // position at angle 2π. With 16 segments there are 18 vertices in total.
                float ratio = (float)i / tessellation;
                float angle = ratio * MathHelper.TwoPi;
                float dx = (float)Math.Cos(angle);
                float dy = (float)Math.Sin(angle);

                Vector3 normal = new Vector3(dx, 0, dy);

                // Create a vertex.
                Vector3 sidePosition = (normal * radius) + (Vector3.Down * height);
                vertices.Add(new VertexFormats.VertexPosition(sidePosition));

                // Create indices for a triangle.
                if (i < tessellation)
                {
                    indices.Add(0);
                    indices.Add((ushort)(i + 1));
                    // While i < tessellation, (i + 1) % (tessellation + 1) equals i + 1, so this
                    // index is i + 2. The side triangles run (0,1,2) … (0,16,17) for 16 segments.
                    indices.Add((ushort)(1 + ((i + 1) % (tessellation + 1))));
                }
            }

            // Create a fan connecting the bottom vertex to the bottom edge of the cone.
            for (int i = 0; i < tessellation - 2; i++)
            {
                indices.Add(1);
                indices.Add((ushort)(1 + ((i + 2) % (tessellation + 1))));
                indices.Add((ushort)(i + 2));
            }

            // Create the vb
            VertexBuffer vertexBuffer = new VertexBuffer(VertexFormats.VertexPosition.VertexFormat);
            // Indices are stored as ushort, so the vertex count (tessellation + 2) has to stay
            // within its range.
            vertexBuffer.SetData(vertices.ToArray(), vertices.Count);

            // Create the ib
            IndexBuffer indexBuffer = new IndexBuffer(indices.ToArray());

            // Bind to the device
            WaveServices.GraphicsDevice.BindVertexBuffer(vertexBuffer);
            WaveServices.GraphicsDevice.BindIndexBuffer(indexBuffer);

            // Create the final mesh
            return new Mesh(0, vertices.Count, 0, indices.Count / 3, vertexBuffer, indexBuffer, PrimitiveType.TriangleList);
        }
    }
}
