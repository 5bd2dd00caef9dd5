/*
 * Turns an array of vertices into a chain of edges that acts as a 2D collider. The base class
 * builds the collider once the owner entity is initialized, and at that point
 * CreateColliderShape2D asks the scene's 2D physics simulation for an edge shape. Later refreshes,
 * whether from the Vertices setter or from the base class's dirty-shape check, pass the vertices,
 * the transform scale and an offset derived from the rectangle origin into that shape. Debug
 * drawing puts the same vertices into world space, and both bounding-box methods approximate the
 * collider as a square around its world center.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics2D
{
    /// <summary>
    /// Edge Collider 2D class.
    /// <see cref="EdgeCollider2D"/>
    /// </summary>    
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances]
    public class EdgeCollider2D : Collider2D
    {
        /// <summary>
        /// Shared by all instances: each constructor call appends the current value to the
        /// component name and then increments it, so the first instance is named EdgeCollider2D0.
        /// </summary>
        private static int instances = 0;
        private IEdgeColliderShape2D edgeColliderShape;

        /// <summary>
        /// Serialized vertex list in the entity's local space; null means the edge shape is
        /// cleared.
        /// </summary>
        [DataMember]
        private Vector2[] vertices;

        /// <summary>
        /// Initializes a new instance of the <see cref="EdgeCollider2D" /> class.
        /// </summary>
        public EdgeCollider2D()
            : base("EdgeCollider2D" + instances++)
        {
        }

        /// <summary>
        /// Gets or sets the vertices.
        /// </summary>
        /// <value>The vertices.</value>
        [DontRenderProperty]
        public Vector2[] Vertices
        {
            get
            {
                return this.vertices;
            }

            set
            {
                this.vertices = value;
                // Refreshes at once, whatever AutoRefresh says. Before the shape exists the
                // refresh returns early, and CreateColliderShape2D picks up these vertices later.
                this.RefreshColliderShapeFromVertexList();
            }
        }

        /// <summary>
        /// Sets default values
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
        }

        /// <summary>
        /// Sets the initial values
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        /// <param name="lineBatch">The line batch.</param>
        public override void DrawDebugLines(LineBatch2D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new System.ArgumentNullException("lineBatch2D cannot be null.");
            }

            this.CheckShape();

            // Lines are drawn only when vertices are set and no rigid body was found up the owner
            // hierarchy.
            if (this.vertices != null && this.rigidBody == null)
            {
                var depth = this.transform2D.DrawOrder;
                var angle = this.RigidBodyAngleOffset + this.UsedTransform.Rotation;
                var position = this.UsedTransform.Position + Vector2.Rotate(this.RigidBodyPositionOffset, this.UsedTransform.Rotation);

                // Moves local vertices so the rectangle's center sits at the origin. With a 100x50
                // rectangle, vertex (50,25) becomes (0,0) before scale, rotation and translation
                // are applied.
                Matrix rectOffset = Matrix.CreateTranslation(new Vector3(-this.transform2D.Rectangle.Width / 2, -this.transform2D.Rectangle.Height / 2, 0.0f));
                Matrix translation = Matrix.CreateTranslation(position.ToVector3());
                Matrix rotationZ = Matrix.CreateRotationZ(angle);
                Matrix scale = Matrix.CreateScale(this.UsedTransform.Scale.ToVector3(1));

                // The product applies rectOffset first, then scale, then rotation about Z, then
                // translation to world position.
                Matrix finalMatrix = rectOffset * scale * rotationZ * translation;

                Vector2[] transformedVertices = new Vector2[this.vertices.Length];
                for (int i = 0; i < this.vertices.Length; i++)
                {
                    Vector2.Transform(ref this.vertices[i], ref finalMatrix, out transformedVertices[i]);
                }

                for (int i = 0; i < this.vertices.Length; i++)
                {
                    // The modulo joins the last vertex back to the first, so three vertices draw
                    // three segments and close the loop.
                    lineBatch.DrawLine(ref transformedVertices[i], ref transformedVertices[(i + 1) % transformedVertices.Length], ref this.lineColor, depth);
                }
            }
        }

        /// <summary>
        /// Gets the Axis Aligned Bounding Box in the Screen Space.
        /// </summary>
        /// <param name="camera">Active camera</param>
        /// <returns>AABB in Screen Space</returns>
        protected override RectangleF GetAABBInScreenSpace(Camera2D camera)
        {
            // Half of the larger scale component, because cachedDimensions holds the transform
            // scale and not the rectangle size; scale (2,4) gives 2. Projecting the center and a
            // point that far above it yields the box's half size in screen pixels.
            float mutiplier = System.Math.Max(this.cachedDimensions.X, this.cachedDimensions.Y) / 2;
            Vector3 p1 = this.GetCenterInWorldSpace();
            Vector3 p2 = new Vector3(p1.X, p1.Y + mutiplier, p1.Z);
            Vector3 p1ss, p2ss;

            camera.Project(ref p1, out p1ss);
            camera.Project(ref p2, out p2ss);

            float halfSize = (p1ss - p2ss).Length();

            return new RectangleF()
            {
                X = p1ss.X - halfSize,
                Y = p1ss.Y - halfSize,
                Width = halfSize * 2,
                Height = halfSize * 2,
            };
        }

        /// <summary>
        /// Gets the Axis Aligned Bounding Box in the Screen Space.
        /// </summary>
        /// <returns>AABB in Screen Space</returns>
        protected override RectangleF GetAABBInScreenSpace()
        {
            float mutiplier = System.Math.Max(this.cachedDimensions.X, this.cachedDimensions.Y) / 2;
            Vector3 p1 = this.GetCenterInWorldSpace();
            Vector3 p2 = new Vector3(p1.X, p1.Y + mutiplier, p1.Z);

            // p2 differs from p1 only in Y, so size equals the multiplier. With scale (2,4) the
            // result is a 4x4 square centered on the collider in world space.
            float size = (p1 - p2).Length();

            return new RectangleF()
            {
                X = p1.X - size,
                Y = p1.Y - size,
                Width = size * 2,
                Height = size * 2,
            };
        }

        /// <summary>
        /// Creates the collider shape
        /// </summary>
        protected override IColliderShape2D CreateColliderShape2D()
        {
            // A disposed owner yields no shape, and BaseCreateColliderShape then stores null.
            if (this.Owner.IsDisposed)
            {
                return null;
            }

            this.edgeColliderShape = this.Owner.Scene.PhysicsManager.PhysicSimulation2D.CreateColliderShape<IEdgeColliderShape2D>();

            // Fills the new shape from the current vertices. Clearing the flag afterwards stops
            // the next CheckShape from rebuilding it straight away.
            this.RefreshColliderShape();

            this.shapeDirty = false;

            return this.edgeColliderShape;
        }

        /// <summary>
        /// Refresh the shape of the collider
        /// </summary>
        public override void RefreshColliderShape()
        {
            if (this.edgeColliderShape == null)
            {
                return;
            }

            this.RefreshColliderShapeFromVertexList();
        }

        private void RefreshColliderShapeFromVertexList()
        {
            if (this.edgeColliderShape == null)
            {
                return;
            }

            if (this.vertices != null)
            {
                RectangleF rect = this.transform2D.Rectangle;
                Vector2 size = this.transform2D.Scale;
                this.cachedDimensions = size;

                Vector2 origin = this.transform2D.Origin;

                // Corrects the offset for the origin so that a centered origin (0.5,0.5) adds
                // nothing. With a 100x50 rectangle, origin (0,0) adds (50,25) and origin (1,1)
                // adds (-50,-25).
                Vector2 localOffset = new Vector2(this.offset.X - (rect.Width * (origin.X - 0.5f)), this.offset.Y - (rect.Height * (origin.Y - 0.5f)));

                // Turns the local offset into RigidBodyPositionOffset, scaled by the transform.
                // When the rigid body's transform is used instead, it is also rotated, and the
                // relative angle ends up in RigidBodyAngleOffset.
                this.RefreshOffsetPosition(localOffset, 0.0f);
                this.edgeColliderShape.SetShapeFromVertices(this.vertices, this.cachedDimensions, this.RigidBodyPositionOffset, this.RigidBodyAngleOffset);
            }
            else
            {
                // Null vertices empty the physics shape, and the field stays null.
                this.edgeColliderShape.SetShapeFromVertices(null);
                this.vertices = null;
            }
        }
    }
}
