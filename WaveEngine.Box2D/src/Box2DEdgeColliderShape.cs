using System.Collections.Generic;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// An open chain of b2EdgeShape segments built from a vertex list. Shape holds a single
    /// placeholder edge, while queries use the chain returned by GetAllShapes.
    /// </summary>
    public class Box2DEdgeColliderShape : Box2DColliderShape<global::Box2D.b2EdgeShape>, IEdgeColliderShape2D
    {
        private global::Box2D.b2EdgeShape[] edgeShapes;
        private Vector2[] vertices;

        #region Properties

        /// <summary>
        /// Gets the vertices.
        /// </summary>
        /// <value>
        /// The vertices.
        /// </value>
        public Vector2[] Vertices
        {
            get
            {
                return this.vertices;
            }
        }

        /// <summary>
        /// Gets the normals.
        /// </summary>
        /// <value>
        /// The normals.
        /// </value>
        public Vector2[] Normals
        {
            get
            {
                // Edge segments carry no normals here, so this is always null.
                return null;
            }
        }

        /// <summary>
        /// Gets the shape type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override ColliderShapeType2D Type
        {
            get
            {
                return ColliderShapeType2D.Edge;
            }
        }
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DEdgeColliderShape"/> class.
        /// </summary>
        public Box2DEdgeColliderShape(Box2DSimulation simulation)
            : base(simulation)
        {
            var edgeShape = new global::Box2D.b2EdgeShape();
            // A zero radius keeps the placeholder edge without any skin around its segment.
            edgeShape.m_radius = 0;
            this.Shape = edgeShape;
        }

        #region ICollider2D

        /// <summary>
        /// Updates the shape.
        /// </summary>
        protected override void RefreshShape()
        {
        }

        /// <summary>
        /// Releases the shape resources.
        /// </summary>
        public override void Dispose()
        {
            this.DestroyShape();
        }

        /// <summary>
        /// Creates a edge shape from the received <see cref="Vector2" /> array.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        public void SetShapeFromVertices(Vector2[] vertices)
        {
            // The identity transform keeps the vertices as given; they are only converted by
            // WorldScale.
            Matrix identity = Matrix.Identity;
            this.SetShapeFromVertices(vertices, ref identity);
        }

        /// <summary>
        /// Creates a edge shape from the received <see cref="Vector2" /> array.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="scale">The scale to apply to the vertices.</param>
        /// <param name="center">The center.</param>
        /// <param name="angle">The angle.</param>
        public void SetShapeFromVertices(Vector2[] vertices, Vector2 scale, Vector2 center, float angle)
        {
            Matrix verticesTransform = CreateVerticesTransform(ref scale, ref center, angle);
            this.SetShapeFromVertices(vertices, ref verticesTransform);
        }
        #endregion

        #region Support methods

        private void SetShapeFromVertices(Vector2[] vertices, ref Matrix transform)
        {
            // Null or empty input clears the chain. GetAllShapes then returns null, which the
            // collide helper treats as no hit.
            if (vertices != null && vertices.Length > 0)
            {
                // Holds the caller's array itself, untransformed. Later edits to it show through
                // Vertices but do not rebuild the edges.
                this.vertices = vertices;

                var edgeShapes = new List<global::Box2D.b2EdgeShape>();

                Vector2 fromVertex = vertices[0];
                Vector2.Transform(ref fromVertex, ref transform, out fromVertex);
                global::Box2D.b2Vec2 prevBox2DVertex = Box2DConverters.ToBox2D(fromVertex, this.simulation.WorldScale);

                // Each pair of consecutive vertices forms one edge, and the last vertex is not
                // joined to the first. For example, 4 vertices give 3 edges, and a single vertex
                // gives an empty array rather than null.
                for (int i = 1; i < vertices.Length; i++)
                {
                    Vector2 toVertex = vertices[i];
                    Vector2.Transform(ref toVertex, ref transform, out toVertex);
                    global::Box2D.b2Vec2 box2dVertex = Box2DConverters.ToBox2D(toVertex, this.simulation.WorldScale);

                    global::Box2D.b2EdgeShape edge = new global::Box2D.b2EdgeShape();
                    edge.Set(prevBox2DVertex, box2dVertex);

                    edgeShapes.Add(edge);

                    fromVertex = toVertex;
                    prevBox2DVertex = box2dVertex;
                }

                this.edgeShapes = edgeShapes.ToArray();
            }
            else
            {
                this.edgeShapes = null;
            }

            // Runs in both branches so the base class sees either the new chain or the cleared
            // one.
            this.BaseRefreshShape();
        }

        internal override global::Box2D.b2Shape[] GetAllShapes()
        {
            return this.edgeShapes;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// The product applies scale to the vertices first, then rotation about the origin, then
        /// translation.
        /// </summary>
        private Matrix CreateVerticesTransform(ref Vector2 scale, ref Vector2 center, float angle)
        {
            Vector2 translate;
            Vector2.Rotate(ref scale, angle, out translate);
            // Example: scale (2,4), angle 0 and center (1,1) give translate (2,4), a new center of
            // (0,1) and a translation of (0,-1). The public overload passes center by value, so
            // overwriting it here does not reach callers.
            center = (translate / 2) - center;
            var centerTranslation = Matrix.CreateTranslation(-center.ToVector3());

            var rotation = Matrix.CreateRotationZ(angle);
            var scaling = Matrix.CreateScale(scale.ToVector3(1));
            return scaling * rotation * centerTranslation;
        }
        #endregion
    }
}
