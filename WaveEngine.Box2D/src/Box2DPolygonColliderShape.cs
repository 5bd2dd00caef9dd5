/*
 * Builds a collider from one or more convex Box2D polygons. The input can be a vertex outline,
 * ready-made convex pieces, or a texture alpha mask traced into an outline. An outline is split
 * into convex parts, and any part with fewer than three vertices is dropped. Every vertex is then
 * moved by a scale, rotate and translate matrix, converted with WorldScale, and set into a new
 * b2PolygonShape. The parts are kept in convexShapes and returned by GetAllShapes in place of the
 * single base Shape. RefreshShape is empty, so the shape changes only inside the SetShape methods.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Box2D.Decomposition;
using WaveEngine.Box2D.TextureTools;
using WaveEngine.Box2D.Utils;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    public class Box2DPolygonColliderShape : Box2DColliderShape<global::Box2D.b2PolygonShape>, IPolygonColliderShape2D
    {
        /// <summary>
        /// Native convex parts built by the last SetShape call; null after a call with null
        /// vertices or data.
        /// </summary>
        private global::Box2D.b2PolygonShape[] convexShapes;
        private Vector2[] vertices;
        /// <summary>
        /// The convex pieces in engine units before the transform, exposed as Data so they can be
        /// passed back to SetShapeFromData without splitting the outline again.
        /// </summary>
        private List<List<Vector2>> convexVerticesList;

        /// <inheritdoc/>
        public Vector2[] Vertices => this.vertices;

        /// <inheritdoc/>
        public List<List<Vector2>> Data => this.convexVerticesList;

        /// <inheritdoc/>
        public Vector2[] Normals => null;

        /// <inheritdoc/>
        public override ColliderShapeType2D Type => ColliderShapeType2D.Polygon;

        public Box2DPolygonColliderShape(Box2DSimulation simulation)
            : base(simulation)
        {
            // Created with radius 0; the SetShape methods fill convexShapes and never write
            // vertices into this shape.
            this.Shape = new global::Box2D.b2PolygonShape()
            {
                m_radius = 0,
            };
        }

        protected override void RefreshShape()
        {
        }

        public override void Dispose()
        {
            this.DestroyShape();
        }

        /// <inheritdoc/>
        public void SetShapeFromVertices(Vector2[] vertices)
        {
            // Unlike the other overloads, this one leaves the Vertices property unchanged.
            Vertices vert = null;
            if (vertices != null)
            {
                vert = new Vertices();
                vert.AddRange(vertices);
            }

            // The identity transform uses the vertices exactly as given, with no centring,
            // rotation or scaling.
            Matrix transform = Matrix.Identity;

            this.SetShapeFromVertices(vert, ref transform);
        }

        /// <inheritdoc/>
        public void SetShapeFromVertices(Vector2[] vertices, float width, float height, Vector2 scale, Vector2 center, float angle)
        {
            this.vertices = vertices;

            Vertices vert = null;
            if (vertices != null)
            {
                vert = new Vertices();
                vert.AddRange(vertices);
            }

            Matrix transform = this.CreateVerticesTransform(width, height, ref scale, ref center, angle);

            this.SetShapeFromVertices(vert, ref transform);
        }

        /// <inheritdoc/>
        public void SetShapeFromData(Vector2[] vertices, List<List<Vector2>> data, float width, float height, Vector2 scale, Vector2 center, float angle)
        {
            List<List<Vector2>> shapeData = data;
            // Without precomputed data, the vertices go through convex decomposition as a plain
            // outline.
            if (shapeData == null)
            {
                this.SetShapeFromVertices(vertices, width, height, scale, center, angle);
            }
            else
            {
                this.vertices = vertices;
                this.convexVerticesList = shapeData;

                Matrix transform = this.CreateVerticesTransform(width, height, ref scale, ref center, angle);

                this.SetShapeFromVertices(shapeData, ref transform);
            }
        }

        /// <inheritdoc/>
        public void SetShapeFromTexture(
            Common.Graphics.Texture texture,
            RectangleF rectangle,
            float alphaThreshold,
            bool holeDetection,
            Vector2 scale,
            Vector2 center,
            float angle)
        {
            try
            {
                Vertices vertices = null;
                if (texture != null)
                {
                    Common.Graphics.Color[] textureData = texture.GetData();

                    uint[] data2D = new uint[textureData.Length];
                    // The cast truncates, so alphaThreshold 0.5 gives 127 and any pixel with alpha
                    // 127 or more counts as solid.
                    byte threshold = (byte)(alphaThreshold * 255);
                    for (int i = 0; i < data2D.Length; i++)
                    {
                        // Builds a binary mask for the tracer: solid pixels have every bit set and
                        // all others are zero.
                        data2D[i] = textureData[i].A >= threshold ? 0xffffffff : 0;
                    }

                    // The texture width tells the tracer how long each row is in the flat pixel
                    // array.
                    vertices = TextureConverter.DetectVertices(data2D, texture.Width, holeDetection);

                    for (int i = 0; i < vertices.Count; i++)
                    {
                        Vector2 item = vertices[i];
                        item += Vector2.Center;
                        vertices[i] = item;
                    }

                    // Calculate scale and adjust to the rect
                    Vector2 size = new Vector2((rectangle.Width) / texture.Width, (rectangle.Height) / texture.Height);
                    // Maps texture pixels onto the rectangle: a 64-pixel-wide texture drawn into a
                    // rectangle 128 wide scales x by 2.
                    for (int i = 0; i < vertices.Count; i++)
                    {
                        vertices[i] *= size;
                    }

                    // Simplify
                    vertices = SimplifyTools.DouglasPeuckerSimplify(vertices, 1);

                    // Vertices holds the scaled, simplified outline before the placement
                    // transform; that transform is applied only to the native parts.
                    this.vertices = vertices.ToArray();
                }
                else
                {
                    this.vertices = null;
                }

                // On the texture path the rectangle's size plays the role of width and height.
                Matrix transform = this.CreateVerticesTransform(rectangle.Width, rectangle.Height, ref scale, ref center, angle);

                this.SetShapeFromVertices(vertices, ref transform);
            }
            catch (Exception)
            {
                throw;
            }
        }

        internal override global::Box2D.b2Shape[] GetAllShapes()
        {
            return this.convexShapes;
        }

        private Matrix CreateVerticesTransform(float width, float height, ref Vector2 scale, ref Vector2 center, float angle)
        {
            // Rotating the scaled size gives the rotated box extent. Half of that, minus the given
            // center, becomes the offset subtracted from each vertex.
            Vector2 realAxis = default;

            Vector2 rectSize = new Vector2(
                width * scale.X,
                height * scale.Y);

            Vector2.Rotate(ref rectSize, angle, out realAxis);

            // Center is passed by ref, so this overwrites the caller's local copy.
            center = (realAxis / 2) - center;

            Matrix trans = Matrix.CreateTranslation(-center.ToVector3(0));
            Matrix rot = Matrix.CreateRotationZ(angle);
            Matrix scl = Matrix.CreateScale(scale.ToVector3(1));

            // Example: width 100, height 50, scale (1,1), angle 0 and center (0,0) give an offset
            // of (50,25), so vertex (100,50) lands at (50,25) and the box is centred on the
            // origin.
            return scl * rot * trans;
        }

        private void SetShapeFromVertices(Vertices vertices, ref Matrix transform)
        {
            if (vertices != null)
            {
                // Box2D polygons must be convex, so a concave outline is split into convex pieces
                // first.
                List<Vertices> verticesList = BayazitDecomposer.ConvexPartition(vertices);

                List<List<Vector2>> shapes = new List<List<Vector2>>();
                for (int i = 0; i < verticesList.Count; i++)
                {
                    Vertices verts = verticesList[i];
                    // A piece with fewer than three vertices cannot form a polygon and is skipped.
                    if (verts.Count >= 3)
                    {
                        shapes.Add(new List<Vector2>(verts));
                    }
                }

                this.SetShapeFromVertices(shapes, ref transform);
            }
            else
            {
                this.convexShapes = null;
            }

            this.BaseRefreshShape();
        }

        private void SetShapeFromVertices(List<List<Vector2>> shapes, ref Matrix transform)
        {
            // Stored before conversion, so Data keeps the untransformed engine-unit pieces.
            this.convexVerticesList = shapes;

            if (this.convexVerticesList != null)
            {
                List<global::Box2D.b2PolygonShape> convexShapesList = new List<global::Box2D.b2PolygonShape>();
                Vector2 transformedVertex = default;

                for (int i = 0; i < this.convexVerticesList.Count; i++)
                {
                    List<Vector2> verticesSource = this.convexVerticesList[i];

                    // Convert and transform all vertices
                    global::Box2D.b2Vec2[] box2dVertices = new global::Box2D.b2Vec2[verticesSource.Count];
                    for (int j = 0; j < verticesSource.Count; j++)
                    {
                        Vector2 item = verticesSource[j];
                        Vector2.Transform(ref item, ref transform, out transformedVertex);
                        // Transformed in engine units first and converted to Box2D units with
                        // WorldScale afterwards.
                        box2dVertices[j] = Box2DConverters.ToBox2D(transformedVertex, this.simulation.WorldScale);
                    }

                    global::Box2D.b2PolygonShape convexShape = new global::Box2D.b2PolygonShape();
                    // Set receives one convex piece from either the decomposition or the caller's
                    // data.
                    convexShape.Set(box2dVertices);

                    convexShapesList.Add(convexShape);
                }

                // Each call replaces the whole array with newly created shapes.
                this.convexShapes = convexShapesList.ToArray();
            }
            else
            {
                this.convexShapes = null;
            }

            this.BaseRefreshShape();
        }
    }
}
