/*
 * Polygon collider whose outline is either traced from a texture or taken from a serialized vertex
 * list. CreateColliderShape2D obtains the native polygon shape, and RefreshColliderShape chooses
 * the source. Stored per-polygon data wins; otherwise the texture at TexturePath is traced with
 * Threshold and DetectHoles, and the traced vertices and data are copied back into serialized
 * fields. Both paths clamp Size, compute cached size and dimensions from the transform, and apply
 * the origin-adjusted offset through RefreshOffsetPosition before handing the shape its data. Size
 * and RotationOffset only mark the shape dirty, while texture settings re-trace at once after
 * initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics2D
{

    /// <summary> Collider2D of type Polygon for 2D Physics system. </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics2D")]
    [AllowMultipleInstances]
    public class PolygonCollider2D : Collider2D
    {
        /// <summary>
        /// A counter shared by all instances that gives each one a distinct base name. It only
        /// grows.
        /// </summary>
        private static int instances = 0;
        /// <summary>
        /// Null until CreateColliderShape2D runs, and every refresh method returns early while it
        /// is null.
        /// </summary>
        private Common.Physics2D.IPolygonColliderShape2D polygonColliderShape;
        [DataMember(Name = "Size")]
        private Vector2 size;
        [DataMember]
        private float rotationOffset;
        /// <summary>
        /// The texture loaded for tracing. It is unloaded by asset path before each reload.
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// The texture
        /// </summary>
        public Texture2D Texture { get { return this.texture; } }

        private string texturePath;

        /// <summary>
        /// Gets or sets the texture path.
        /// </summary>
        /// <value>
        /// The texture path.
        /// </value>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Texture)]
        public string TexturePath
        {
            get
            {
                return this.texturePath;
            }

            set
            {
                this.texturePath = value;

                if (isInitialized)
                {
                    this.RefreshColliderShapeFromTexture();
                }
            }
        }

        /// <summary>
        /// Transform scale multiplied by Size, passed to the native shape as its size.
        /// </summary>
        private Vector2 cachedSize;

        [DataMember]
        private float threshold;

        /// <summary>
        /// Gets or sets the transparency threshold.
        /// </summary>
        /// <value>
        /// The threshold.
        /// </value>
        public float Threshold
        {
            get
            {
                return this.threshold;
            }

            set
            {
                var oldValue = this.threshold;
                // The value is clamped to [0, 1], so 1.5 becomes 1 and -0.2 becomes 0. An
                // unchanged result skips the re-trace.
                this.threshold = Math.Max(0, Math.Min(1, value));

                if (this.isInitialized && this.threshold != oldValue)
                {
                    this.RefreshColliderShapeFromTexture();
                }
            }
        }

        [DataMember]
        private Vector2[] vertices;
        [DataMember]
        private List<PolygonShapeData> internalData;
        [DataMember]
        private bool detectHoles;

        /// <summary>
        /// Gets or sets a value indicating whether [detect holes].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [detect holes]; otherwise, <c>false</c>.
        /// </value>
        public bool DetectHoles
        {
            get
            {
                return this.detectHoles;
            }

            set
            {
                var oldValue = this.detectHoles;
                this.detectHoles = value;

                if (this.isInitialized && this.detectHoles != oldValue)
                {
                    this.RefreshColliderShapeFromTexture();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public Vector2 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                this.size = value;
                // Only flags the shape; the rebuild happens wherever the flag is checked.
                this.shapeDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the rotation offset in degrees.
        /// </summary>
        /// <value>
        /// The rotation offset.
        /// </value>
        [RenderProperty(typeof(WaveEngine.Common.Attributes.Converters.FloatRadianToDegreeConverter))]
        public float RotationOffset
        {
            get
            {
                return this.rotationOffset;
            }

            set
            {
                this.rotationOffset = value;
                this.shapeDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the polygon shape vertices.
        /// </summary>
        /// <value>
        /// The vertices.
        /// </value>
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
                // Applied at once, but only when internalData is non-empty; otherwise the native
                // shape is cleared.
                this.RefreshColliderShapeFromVertexList();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonCollider2D" /> class.
        /// </summary>
        public PolygonCollider2D()
            : base("PolygonColldier2D" + instances++)
        {
        }

        /// <summary>
        /// Default values of the component properties.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.size = Vector2.One;
            // Half transparency is the default cut between solid and empty pixels.
            this.threshold = 0.5f;
        }

        /// <summary>
        /// Called when the component has been initialized.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Draws the shape information.
        /// </summary>
        /// <param name="lineBatch">The line batch.</param>
        public override void DrawDebugLines(Graphics.LineBatch2D lineBatch)
        {
            if (lineBatch == null)
            {
                throw new ArgumentNullException("lineBatch2D cannot be null.");
            }

            // Brings the shape up to date first, so the lines match the current settings.
            this.CheckShape();

            // Nothing is drawn without vertices or while a rigidBody is set.
            if (vertices == null || rigidBody != null)
            {
                return;
            }

            float drawOrder = this.transform2D.DrawOrder;

            // The position offset is rotated by the transform's rotation before it is added, so it
            // turns with the entity.
            float rigidBodyAngle = this.RigidBodyAngleOffset + this.UsedTransform.Rotation;
            Vector2 rigidBodyPosition = this.UsedTransform.Position + Vector2.Rotate(this.RigidBodyPositionOffset, this.UsedTransform.Rotation);

            // Build transformation matrix
            Matrix localMat = Matrix.CreateTranslation(-this.transform2D.Rectangle.Width / 2, -this.transform2D.Rectangle.Height / 2, 0f);
            var translationMatrix = Matrix.CreateTranslation(rigidBodyPosition.ToVector3(0));
            var rotationMatrix = Matrix.CreateRotationZ(rigidBodyAngle);
            var scaleMatrix = Matrix.CreateScale((this.UsedTransform.Scale * this.size).ToVector3(1f));
            // The matrices apply left to right. First, vertices are shifted by half the transform
            // rectangle, so vertex (50,25) in a 100x50 rectangle moves to the origin. They are
            // then scaled by transform scale times Size, rotated, and translated to the body
            // position.
            Matrix worldMatrix = localMat * scaleMatrix * rotationMatrix * translationMatrix;

            Vector2[] vertexListTr = new Vector2[vertices.Length];

            for (int i = 0; i < vertices.Length; ++i)
            {
                Vector2.Transform(ref vertices[i], ref worldMatrix, out vertexListTr[i]);
            }

            for (int i = 0; i < vertices.Length; ++i)
            {
                // The modulo closes the outline: with four vertices, the last edge runs from index
                // 3 back to 0.
                lineBatch.DrawLine(ref vertexListTr[i], ref vertexListTr[(i + 1) % vertexListTr.Length], ref this.lineColor, drawOrder);
            }
        }

        /// <summary>
        /// Gets the aabb in screen space.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>
        /// A AABB area
        /// </returns>
        protected override RectangleF GetAABBInScreenSpace(Camera2D camera)
        {
            // The radius is half the larger cached dimension, so dimensions (100,40) give 50.
            float radius = System.Math.Max(this.cachedDimensions.X, this.cachedDimensions.Y) / 2;
            var centerInWorldSpace = this.GetCenterInWorldSpace();
            var bottomCenterInWorldSpace = new Vector3(centerInWorldSpace.X, centerInWorldSpace.Y + radius, centerInWorldSpace.Z);

            Vector3 p0;
            // Projecting the centre and a point one radius below it measures the radius in screen
            // space. That length becomes the half-width of a square box.
            camera.Project(ref centerInWorldSpace, out p0);
            Vector3 p1;
            camera.Project(ref bottomCenterInWorldSpace, out p1);

            Vector3 distanceVector = p0 - p1;
            float distanceBetweenPoints = distanceVector.Length();

            // Radius between centers is distance / radius
            var aabb = new RectangleF
            {
                X = p0.X - distanceBetweenPoints,
                Y = p0.Y - distanceBetweenPoints,
                Width = distanceBetweenPoints * 2,
                Height = distanceBetweenPoints * 2,
            };

            return aabb;
        }

        /// <summary>
        /// Gets the aabb in screen space.
        /// </summary>
        /// <returns>
        /// A AABB area
        /// </returns>
        protected override RectangleF GetAABBInScreenSpace()
        {
            // Without a camera the same square is built in world units: centre (10,20) and radius
            // 50 give X -40, Y -30, and a width and height of 100.
            float radius = System.Math.Max(this.cachedDimensions.X, this.cachedDimensions.Y) / 2;
            var centerInWorldSpace = this.GetCenterInWorldSpace();
            var bottomCenterInWorldSpace = new Vector3(centerInWorldSpace.X, centerInWorldSpace.Y + radius, centerInWorldSpace.Z);

            float distanceBetweenPoints;
            Vector3 distanceVector = centerInWorldSpace - bottomCenterInWorldSpace;
            distanceBetweenPoints = distanceVector.Length();

            // Radius between centers is distance / radius
            var aabb = new RectangleF
            {
                X = centerInWorldSpace.X - distanceBetweenPoints,
                Y = centerInWorldSpace.Y - distanceBetweenPoints,
                Width = distanceBetweenPoints * 2,
                Height = distanceBetweenPoints * 2,
            };

            return aabb;
        }

        /// <summary>
        /// Creates the collider shape2 d.
        /// </summary>
        /// <returns>The collider shape2D</returns>
        protected override Common.Physics2D.IColliderShape2D CreateColliderShape2D()
        {
            // A disposed owner gets no shape, and the scene's simulation is left untouched.
            if (this.Owner.IsDisposed)
            {
                return null;
            }

            this.polygonColliderShape = this.Owner.Scene.PhysicsManager.PhysicSimulation2D.CreateColliderShape<Common.Physics2D.IPolygonColliderShape2D>();
            this.RefreshColliderShape();
            // The shape was just built from the current settings, so it is no longer dirty.
            this.shapeDirty = false;
            return this.polygonColliderShape;
        }

        public override void RefreshColliderShape()
        {
            if (this.polygonColliderShape == null)
            {
                return; // Not CreateColliderShape2D called
            }

            // Stored vertex data is used first, so a deserialized collider keeps its saved outline
            // without reading the texture again.
            if (this.internalData != null && this.internalData.Count > 0)
            {
                this.RefreshColliderShapeFromVertexList();
            }
            else
            {
                this.RefreshColliderShapeFromTexture();
            }
        }

        private void RefreshColliderShapeFromVertexList()
        {
            if (this.polygonColliderShape == null)
            {
                return; // Not CreateColliderShape2D called
            }

            if (this.internalData != null && this.internalData.Count > 0)
            {
                // Size is raised to at least Collider2D.MinSize on each axis, and the clamped
                // value stays in the field.
                this.size.X = Math.Max(this.size.X, Collider2D.MinSize);
                this.size.Y = Math.Max(this.size.Y, Collider2D.MinSize);

                var textureRect = this.transform2D.Rectangle;
                var scale = this.transform2D.Scale;
                var origin = this.transform2D.Origin;

                this.cachedSize = new Vector2(scale.X * this.size.X, scale.Y * this.size.Y);
                this.cachedDimensions = new Vector2(
                    textureRect.Width * scale.X * this.size.X,
                    textureRect.Height * scale.Y * this.size.Y);

                // Moves the collider centre to match the transform origin. Offset 0, width 100 and
                // origin X 0 give 0 - 100 * (0 - 0.5) = 50, while origin 0.5 gives no shift.
                var origPos = new Vector2(
                    this.offset.X - (textureRect.Width * (origin.X - 0.5f)),
                    this.offset.Y - (textureRect.Height * (origin.Y - 0.5f)));

                this.RefreshOffsetPosition(origPos, this.rotationOffset);

                // The native shape takes plain vertex lists, so the serializable wrappers are
                // unwrapped.
                var data = this.internalData.Select(d => d.Vertices).ToList();

                this.polygonColliderShape.SetShapeFromData(this.vertices, data, textureRect.Width, textureRect.Height, this.cachedSize, this.RigidBodyPositionOffset, this.RigidBodyAngleOffset);
            }
            else
            {
                polygonColliderShape.SetShapeFromVertices(null);
            }
        }

        private void RefreshColliderShapeFromTexture()
        {
            // The previous texture is unloaded even when the native shape does not exist yet.
            if (this.texture != null && !string.IsNullOrEmpty(this.texture.AssetPath))
            {
                Assets.UnloadAsset(this.texture.AssetPath);
                this.texture = null;
            }

            if (this.polygonColliderShape == null)
            {
                return; // Not CreateColliderShape2D called
            }

            if (!string.IsNullOrEmpty(this.texturePath))
            {
                this.texture = Assets.LoadAsset<Texture2D>(this.TexturePath);

                this.size.X = Math.Max(this.size.X, Collider2D.MinSize);
                this.size.Y = Math.Max(this.size.Y, Collider2D.MinSize);

                var textureRect = this.transform2D.Rectangle;
                var scale = this.transform2D.Scale;
                var origin = this.transform2D.Origin;

                this.cachedSize = new Vector2(scale.X * this.size.X, scale.Y * this.size.Y);
                this.cachedDimensions = new Vector2(
                    textureRect.Width * scale.X * this.size.X,
                    textureRect.Height * scale.Y * this.size.Y);

                var origPos = new Vector2(
                    this.offset.X - (textureRect.Width * (origin.X - 0.5f)),
                    this.offset.Y - (textureRect.Height * (origin.Y - 0.5f)));

                this.RefreshOffsetPosition(origPos, this.rotationOffset);

                // Tracing happens inside the native shape; its results are read back on the
                // following lines.
                this.polygonColliderShape.SetShapeFromTexture(this.texture, textureRect, this.threshold, this.detectHoles, this.cachedSize, this.RigidBodyPositionOffset, this.RigidBodyAngleOffset);
                // Copying the traced result into the serialized fields makes a later
                // RefreshColliderShape take the vertex-list path instead of tracing again.
                this.vertices = this.polygonColliderShape.Vertices;

                this.internalData = this.polygonColliderShape.Data.Select(d => new PolygonShapeData()
                                                            {
                                                                Vertices = d
                                                            })
                                                          .ToList();
            }
            else
            {
                // An empty texture path clears the native shape and both stored outlines.
                polygonColliderShape.SetShapeFromVertices(null);
                this.vertices = null;
                this.internalData = null;
            }
        }

        private bool HasTexturePathDefined()
        {
            return string.IsNullOrEmpty(this.texturePath);
        }
    }

    /// <summary>
    /// Wraps one polygon's vertex list so the collider can serialize a list of polygons.
    /// </summary>
    [DataContract]
    internal class PolygonShapeData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonShapeData"/> class.
        /// </summary>
        public PolygonShapeData()
        {
        }

        /// <summary>
        /// Gets or sets the vertices.
        /// </summary>
        /// <value>
        /// The vertices.
        /// </value>
        [DataMember]
        public List<Vector2> Vertices { get; set; }
    }
}
