namespace WaveEngine.Components.Shared.Graphics3D
{
    using System;
    using System.Collections.Generic;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Materials.VertexFormats;

    /// <summary>
    /// Builds the geometry of the primitive meshes (cube, sphere, cylinder, cone, torus, plane):
    /// vertices with position, normal and texture coordinate, and a triangle list, front faces
    /// clockwise as seen from outside. Every builder makes a shape of unit size centred on the
    /// origin unless its parameters say otherwise.
    /// </summary>
    public class GeometricPrimitive
    {
        private readonly List<VertexPositionDualTextureColor> vertices = new List<VertexPositionDualTextureColor>();

        private readonly List<ushort> indices = new List<ushort>();

        /// <summary>
        /// Gets the number of vertices added so far.
        /// </summary>
        public int CurrentVertex
        {
            get { return this.vertices.Count; }
        }

        /// <summary>
        /// A cube of the given side.
        /// </summary>
        /// <param name="size">The side.</param>
        /// <returns>The builder.</returns>
        public static GeometricPrimitive Cube(float size)
        {
            var result = new GeometricPrimitive();
            Vector3[] normals = { Vector3.UnitZ, -Vector3.UnitZ, Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY };
            foreach (Vector3 normal in normals)
            {
                // Two vectors at right angles to the face normal and to each other.
                var side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);
                int first = result.CurrentVertex;
                result.AddTriangle(first, first + 1, first + 2);
                result.AddTriangle(first, first + 2, first + 3);
                float half = size / 2;
                result.AddVertex((normal - side1 - side2) * half, normal, new Vector2(1, 1));
                result.AddVertex((normal - side1 + side2) * half, normal, new Vector2(0, 1));
                result.AddVertex((normal + side1 + side2) * half, normal, new Vector2(0, 0));
                result.AddVertex((normal + side1 - side2) * half, normal, new Vector2(1, 0));
            }

            return result;
        }

        /// <summary>
        /// A UV sphere.
        /// </summary>
        /// <param name="diameter">The diameter.</param>
        /// <param name="tessellation">The number of rings from pole to pole.</param>
        /// <returns>The builder.</returns>
        public static GeometricPrimitive Sphere(float diameter, int tessellation)
        {
            var result = new GeometricPrimitive();
            int verticalSegments = tessellation;
            int horizontalSegments = tessellation * 2;
            float radius = diameter / 2;

            for (int i = 0; i <= verticalSegments; i++)
            {
                float latitude = ((i * MathHelper.Pi) / verticalSegments) - MathHelper.PiOver2;
                float dy = (float)Math.Sin(latitude);
                float dxz = (float)Math.Cos(latitude);
                for (int j = 0; j <= horizontalSegments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / horizontalSegments;
                    var normal = new Vector3((float)Math.Cos(longitude) * dxz, dy, (float)Math.Sin(longitude) * dxz);
                    result.AddVertex(normal * radius, normal, new Vector2((float)j / horizontalSegments, 1 - ((float)i / verticalSegments)));
                }
            }

            int stride = horizontalSegments + 1;
            for (int i = 0; i < verticalSegments; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    int next = i + 1;
                    result.AddTriangle((i * stride) + j, (i * stride) + j + 1, (next * stride) + j);
                    result.AddTriangle((i * stride) + j + 1, (next * stride) + j + 1, (next * stride) + j);
                }
            }

            return result;
        }

        /// <summary>
        /// A cylinder along Y, with its caps.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <param name="diameter">The diameter.</param>
        /// <param name="tessellation">The number of sides.</param>
        /// <returns>The builder.</returns>
        public static GeometricPrimitive Cylinder(float height, float diameter, int tessellation)
        {
            return Frustum(height, diameter, diameter, tessellation);
        }

        /// <summary>
        /// A cone along Y, its tip up, with its base cap.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <param name="diameter">The diameter of the base.</param>
        /// <param name="tessellation">The number of sides.</param>
        /// <returns>The builder.</returns>
        public static GeometricPrimitive Cone(float height, float diameter, int tessellation)
        {
            return Frustum(height, diameter, 0, tessellation);
        }

        /// <summary>
        /// A torus around Y.
        /// </summary>
        /// <param name="diameter">The diameter of the ring's centre line.</param>
        /// <param name="thickness">The diameter of the tube.</param>
        /// <param name="tessellation">The number of segments around the ring and the tube.</param>
        /// <returns>The builder.</returns>
        public static GeometricPrimitive Torus(float diameter, float thickness, int tessellation)
        {
            var result = new GeometricPrimitive();
            int stride = tessellation + 1;
            for (int i = 0; i <= tessellation; i++)
            {
                float outerAngle = i * MathHelper.TwoPi / tessellation;
                Matrix transform = Matrix.CreateTranslation(diameter / 2, 0, 0) * Matrix.CreateRotationY(outerAngle);
                for (int j = 0; j <= tessellation; j++)
                {
                    float innerAngle = j * MathHelper.TwoPi / tessellation;
                    var normal = new Vector3((float)Math.Cos(innerAngle), (float)Math.Sin(innerAngle), 0);
                    Vector3 position = Vector3.Transform(normal * (thickness / 2), transform);
                    result.AddVertex(position, Vector3.TransformNormal(normal, transform), new Vector2((float)i / tessellation, (float)j / tessellation));
                }
            }

            for (int i = 0; i < tessellation; i++)
            {
                for (int j = 0; j < tessellation; j++)
                {
                    int a = (i * stride) + j;
                    int b = ((i + 1) * stride) + j;
                    result.AddTriangle(a, a + 1, b);
                    result.AddTriangle(a + 1, b + 1, b);
                }
            }

            return result;
        }

        /// <summary>
        /// A rectangle facing its normal, and on both sides when asked.
        /// </summary>
        /// <param name="normal">The direction the front face looks to.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="twoSides">Whether the back face is built too.</param>
        /// <param name="uvHorizontalFlip">Whether the texture is mirrored left to right.</param>
        /// <param name="uvVerticalFlip">Whether the texture is mirrored top to bottom.</param>
        /// <returns>The builder.</returns>
        public static GeometricPrimitive Plane(Vector3 normal, float width, float height, bool twoSides, bool uvHorizontalFlip, bool uvVerticalFlip)
        {
            var result = new GeometricPrimitive();
            normal.Normalize();
            var side1 = new Vector3(normal.Y, normal.Z, normal.X);
            Vector3 side2 = Vector3.Cross(normal, side1);
            side1 *= height / 2;
            side2 *= width / 2;
            float u0 = uvHorizontalFlip ? 1 : 0;
            float v0 = uvVerticalFlip ? 1 : 0;
            Vector3[] corners = { -side1 - side2, -side1 + side2, side1 + side2, side1 - side2 };
            Vector2[] uvs = { new Vector2(1 - u0, 1 - v0), new Vector2(u0, 1 - v0), new Vector2(u0, v0), new Vector2(1 - u0, v0) };

            for (int i = 0; i < 4; i++)
            {
                result.AddVertex(corners[i], normal, uvs[i]);
            }

            result.AddTriangle(0, 1, 2);
            result.AddTriangle(0, 2, 3);

            if (twoSides)
            {
                for (int i = 0; i < 4; i++)
                {
                    result.AddVertex(corners[i], -normal, uvs[i]);
                }

                result.AddTriangle(4, 6, 5);
                result.AddTriangle(4, 7, 6);
            }

            return result;
        }

        /// <summary>
        /// Adds a vertex.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="normal">The normal.</param>
        /// <param name="texCoord">The texture coordinate.</param>
        public void AddVertex(Vector3 position, Vector3 normal, Vector2 texCoord)
        {
            this.vertices.Add(new VertexPositionDualTextureColor(position, normal, texCoord, texCoord, Color.White));
        }

        /// <summary>
        /// Adds a triangle by the indices of its vertices.
        /// </summary>
        /// <param name="a">The first vertex.</param>
        /// <param name="b">The second vertex.</param>
        /// <param name="c">The third vertex.</param>
        public void AddTriangle(int a, int b, int c)
        {
            this.indices.Add((ushort)a);
            this.indices.Add((ushort)b);
            this.indices.Add((ushort)c);
        }

        /// <summary>
        /// Creates the mesh of the geometry, with its bounding box.
        /// </summary>
        /// <returns>The mesh.</returns>
        public Mesh CreateMesh()
        {
            var vertexBuffer = new VertexBuffer(VertexPositionDualTextureColor.VertexFormat);
            vertexBuffer.SetData(this.vertices.ToArray());
            var indexBuffer = new IndexBuffer(this.indices.ToArray());

            Vector3 min = this.vertices[0].Position;
            Vector3 max = min;
            foreach (var vertex in this.vertices)
            {
                Vector3 position = vertex.Position;
                min = new Vector3(Math.Min(min.X, position.X), Math.Min(min.Y, position.Y), Math.Min(min.Z, position.Z));
                max = new Vector3(Math.Max(max.X, position.X), Math.Max(max.Y, position.Y), Math.Max(max.Z, position.Z));
            }

            return new Mesh(vertexBuffer, indexBuffer, PrimitiveType.TriangleList)
            {
                BoundingBox = new BoundingBox(min, max),
            };
        }

        /// <summary>
        /// A frustum of a cone along Y (a cylinder when both diameters match, a cone when the top
        /// one is 0).
        /// </summary>
        private static GeometricPrimitive Frustum(float height, float bottomDiameter, float topDiameter, int tessellation)
        {
            var result = new GeometricPrimitive();
            float half = height / 2;
            float slope = (bottomDiameter - topDiameter) / 2 / height;

            for (int i = 0; i <= tessellation; i++)
            {
                float angle = i * MathHelper.TwoPi / tessellation;
                var direction = new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle));
                Vector3 normal = direction + new Vector3(0, slope, 0);
                normal.Normalize();
                float u = (float)i / tessellation;
                result.AddVertex((direction * topDiameter / 2) + new Vector3(0, half, 0), normal, new Vector2(u, 0));
                result.AddVertex((direction * bottomDiameter / 2) - new Vector3(0, half, 0), normal, new Vector2(u, 1));
            }

            for (int i = 0; i < tessellation; i++)
            {
                int a = i * 2;
                result.AddTriangle(a, a + 1, a + 2);
                result.AddTriangle(a + 1, a + 3, a + 2);
            }

            if (topDiameter > 0)
            {
                result.AddCap(tessellation, half, topDiameter / 2, Vector3.UnitY);
            }

            result.AddCap(tessellation, -half, bottomDiameter / 2, -Vector3.UnitY);
            return result;
        }

        /// <summary>
        /// Adds a flat round cap at a height, facing up or down.
        /// </summary>
        private void AddCap(int tessellation, float y, float radius, Vector3 normal)
        {
            int center = this.CurrentVertex;
            this.AddVertex(new Vector3(0, y, 0), normal, new Vector2(0.5f, 0.5f));
            for (int i = 0; i < tessellation; i++)
            {
                float angle = i * MathHelper.TwoPi / tessellation;
                float dx = (float)Math.Cos(angle);
                float dz = (float)Math.Sin(angle);
                this.AddVertex(new Vector3(dx * radius, y, dz * radius), normal, new Vector2((dx + 1) / 2, (dz + 1) / 2));
            }

            for (int i = 0; i < tessellation; i++)
            {
                int a = center + 1 + i;
                int b = center + 1 + ((i + 1) % tessellation);
                if (normal.Y > 0)
                {
                    this.AddTriangle(center, a, b);
                }
                else
                {
                    this.AddTriangle(center, b, a);
                }
            }
        }
    }
}
