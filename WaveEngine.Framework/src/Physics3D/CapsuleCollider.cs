/*
 * Keeps an oriented box that stands in for a capsule on the entity, and also builds the capsule
 * body for the physics simulation. The box is used for camera containment, intersection queries
 * and debug drawing. Initialize and each Update call BoundingBoxInitialize. On the first run, or
 * when the model's bounding box is refreshed, it takes the length from the model box's Y span and
 * the radius from half its Z span, resets the box at the origin and marks position and scale
 * dirty. Update then moves, resizes or re-orients the box only when the transform differs from the
 * cached values, and rebuilds the rotation matrix that DrawDebugLines uses. CreatePhysicObject
 * scales length and radius by the scale cached in internalScale, so it depends on that cache
 * having been filled.
 */
#region Using Statements
using System;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Physics;
#endregion

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Capsule Collider 3D
    /// </summary>
    public sealed class CapsuleCollider : Collider3D
    {
        /// <summary>
        /// Shared counter appended to each instance's name and incremented once per construction,
        /// giving CapsuleCollider0, CapsuleCollider1 and so on.
        /// </summary>
        private static int instances = 0;

        /// <summary>
        /// World-space box used by every containment and intersection query. BoundingBoxInitialize
        /// replaces it with InitialBoundingBox, and Update then changes its centre, half extent and
        /// orientation separately.
        /// </summary>
        private BoundingOrientedBox boxCollider;

        /// <summary>
        /// Offset added to the transformed entity position when placing boxCollider. The
        /// constructor sets it to zero and Center only reads it.
        /// </summary>
        private Vector3 center;

        /// <summary>
        /// Unscaled half sizes: X and Z hold Radius and Y holds half of Length. Update multiplies
        /// them by the transform scale.
        /// </summary>
        private Vector3 halfExtent;
        /// <summary>
        /// Scratch vectors reused by DrawDebugLines so that no vectors are allocated per frame.
        /// Their values only matter within one draw call.
        /// </summary>
        private Vector3 firstVertex = Vector3.Zero;
        private Vector3 secondVertex = Vector3.Zero;
        private Vector3 transformVector = Vector3.Zero;

        private Color lineColor;

        /// <summary>
        /// Quarter turn about X, applied only to the two end circles. It turns the Z offsets of the
        /// circle centres onto the Y axis, along which the lines and arcs are laid out.
        /// </summary>
        private Matrix xRotation;

        /// <summary>
        /// Centres of the two end circles in local space, before the draw matrix is applied.
        /// </summary>
        private Vector3 upCircle;
        private Vector3 downCircle;
        private AxisDirection direction;
        /// <summary>
        /// Set by the Direction setter and cleared by Update after directionMatrix is rebuilt.
        /// </summary>
        private bool directionChanged;

        private float radius;
        /// <summary>
        /// Backing field for Length, read by the half extent, the debug shape and the physics body.
        /// </summary>
        private float lenght;
        /// <summary>
        /// False until BoundingBoxInitialize runs; ResolveDependencies clears it so the sizes are
        /// derived again from the model.
        /// </summary>
        private bool boundingInitialized;
        private Matrix translationMatrix;
        /// <summary>
        /// Reset to zero on each draw, so the debug shape is built around the local origin and only
        /// the draw matrix places it in the world.
        /// </summary>
        private Vector3 currentTransformPosition;
        /// <summary>
        /// Orientation of the box combined with directionMatrix. Update rebuilds it only when the
        /// orientation cache differs from the transform.
        /// </summary>
        private Matrix rotationMatrix;
        private BoundingFrustum bounding;
        /// <summary>
        /// Orientation cache compared against Transform3D.Orientation. After the orientation branch
        /// it holds the quaternion of rotationMatrix, which includes directionMatrix. With a
        /// non-identity direction it therefore differs from the transform's orientation, and the
        /// branch runs again on the next Update.
        /// </summary>
        private Quaternion internalQuaternion;
        private Vector3 internalPosition;
        /// <summary>
        /// Forces the next Update to recompute the box centre even if the position has not changed.
        /// </summary>
        private bool positionDirty;
        /// <summary>
        /// Last Transform3D.Scale seen by Update or BoundingBoxInitialize; CreatePhysicObject also
        /// reads it.
        /// </summary>
        private Vector3 internalScale;
        private bool scaleDirty;
        /// <summary>
        /// Transformed box origin, which equals the entity's world translation. It is added to
        /// center to give the box centre.
        /// </summary>
        private Vector3 localCenter;

        #region Public Properties
        /// <summary>
        /// Debug line color
        /// </summary>
        public Color LineColor
        {
            get
            {
                return this.lineColor;
            }

            set
            {
                this.lineColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>The radius.</value>
        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                // Marks scale dirty so the next Update recomputes halfExtent and the box size even
                // when the transform scale is unchanged.
                this.scaleDirty = true;
                this.radius = value;
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        public float Length
        {
            get
            {
                return this.lenght;
            }

            set
            {
                // Same as Radius: the next Update recomputes the half extent from the new length.
                this.scaleDirty = true;
                this.lenght = value;
            }
        }

        /// <summary>
        /// Gets the center.
        /// </summary>
        /// <value>The center.</value>
        public Vector3 Center
        {
            get
            {
                return this.center;
            }
        }

        /// <summary>
        /// Rotation that turns the capsule's Y-based axis onto the chosen axis; it stays identity
        /// for YAxis.
        /// </summary>
        private Matrix directionMatrix = Matrix.Identity;

        public AxisDirection Direction
        {
            get
            {
                return this.direction;
            }

            set
            {
                // The flag is raised only on a real change, so assigning the current direction
                // triggers no rebuild.
                if (this.direction != value)
                {
                    this.direction = value;
                    this.directionChanged = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// The axis direction.
        /// </summary>
        public enum AxisDirection
        {
            /// <summary>
            /// X axis.
            /// </summary>
            XAxis,

            /// <summary>
            /// Y axis.
            /// </summary>
            YAxis,

            /// <summary>
            /// Z axis.
            /// </summary>
            ZAxis
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CapsuleCollider"/> class.
        /// </summary>
        public CapsuleCollider()
            : base("CapsuleCollider" + CapsuleCollider.instances++)
        {
            // The field starts at XAxis, the enum's zero value, so this assignment raises
            // directionChanged. The first Update then sets directionMatrix to identity.
            this.Direction = AxisDirection.YAxis;
            this.lineColor = Color.Purple;
            // Both setters mark scale dirty. BoundingBoxInitialize later overwrites these defaults
            // from the model's bounding box.
            this.Radius = 0.5f;
            this.Length = 1.0f;
            this.xRotation = Matrix.CreateRotationX(MathHelper.PiOver2);

            // The direction is already YAxis at this point, so the setter changes nothing.
            this.Direction = AxisDirection.YAxis;

            this.center = Vector3.Zero;
        }

        /// <summary>
        /// Checks if the collider is contained in a camera.
        /// </summary>
        /// <param name="camera">Target camera.</param>
        /// <returns>True if the collider is contained in the camera.</returns>
        public override bool ContainIn(Camera camera)
        {
            if (camera == null)
            {
                throw new ArgumentNullException("camera", "Camera cannot be null.");
            }

            // Keeps the camera's frustum in the bounding field.
            this.bounding = camera.BoundingFrustum;
            ContainmentType result = default(ContainmentType);
            // The box is converted to a frustum and tested inside the camera frustum. Any result
            // other than the enum's default value counts as contained.
            return bounding.Contains(this.boxCollider.ConvertToFrustum()) != result;
        }

        /// <summary>
        /// Determines whether the specified object intersects with another.
        /// </summary>
        /// <param name="boundingFrustum">The bounding frustum to test against.</param>
        /// <returns>True if the specified object intersects.</returns>
        public bool Intersects(ref BoundingFrustum boundingFrustum)
        {
            // Every Intersects overload delegates to boxCollider. The tests use the box, not the
            // rounded capsule, as it stood after the last Update.
            return this.boxCollider.Intersects(boundingFrustum);
        }

        /// <summary>
        /// Determines whether the specified object intersects with another.
        /// </summary>
        /// <param name="boundingOrientedBox">The Valid parameter types are BoundingBox, BoundingFrustum, and BoundingOrientedBox.</param>
        /// <returns>True if the specified object intersects.</returns>
        public bool Intersects(ref BoundingOrientedBox boundingOrientedBox)
        {
            return this.boxCollider.Intersects(ref boundingOrientedBox);
        }

        /// <summary>
        /// Determines whether the specified object intersects with another.
        /// </summary>
        /// <param name="boundingSphere">The bounding sphere to test against.</param>
        /// <returns>True if the specified object intersects.</returns>
        public bool Intersects(ref BoundingSphere boundingSphere)
        {
            return this.boxCollider.Intersects(ref boundingSphere);
        }

        /// <summary>
        /// Determines whether the specified object intersects with another.
        /// </summary>
        /// <param name="boundingBox">The bounding box to test against.</param>
        /// <returns>True if the specified object intersects.</returns>
        public bool Intersects(ref BoundingBox boundingBox)
        {
            return this.boxCollider.Intersects(ref boundingBox);
        }

        /// <summary>
        /// Determines whether the specified object intersects with another.
        /// </summary>
        /// <param name="plane">The plane to test against.</param>
        /// <returns>The type of intersection</returns>
        public PlaneIntersectionType Intersects(ref Plane plane)
        {
            return this.boxCollider.Intersects(ref plane);
        }

        /// <summary>
        /// Determines whether the specified object intersects with another.
        /// </summary>
        /// <param name="ray">The ray to test against.</param>
        /// <returns>The distance of the intersection of the ray or null if there is no intersection.</returns>
        public float? Intersects(ref Ray ray)
        {
            return this.boxCollider.Intersects(ref ray);
        }

        /// <summary>
        /// Scratch matrix reused within DrawDebugLines, first for the circles and then for the
        /// lines and arcs.
        /// </summary>
        private Matrix m;

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        /// <param name="lineBatch">The line batch.</param>
        public override void DrawDebugLines(LineBatch3D lineBatch)
        {
            // Builds xRotation × scale × rotationMatrix × translation to the box centre. The
            // circles are turned by xRotation before scaling, orientation and placement.
            this.m = Matrix.CreateScale(this.Transform3D.Scale);
            Matrix.Multiply(ref this.m, ref this.rotationMatrix, out this.m);
            Matrix.Multiply(ref this.xRotation, ref this.m, out this.m);
            Matrix.CreateTranslation(ref this.boxCollider.Center, out this.translationMatrix);
            Matrix.Multiply(ref this.m, ref this.translationMatrix, out this.m);

            this.currentTransformPosition = Vector3.Zero;

            // Half the straight part between the caps, from (Length − 2·Radius) / 2. For example,
            // Length 3 and Radius 0.5 give 1, and Length 1 and Radius 0.5 give 0. A negative
            // result, such as −0.2 for Length 0.6, is clamped to 0 so the caps meet.
            float allowedLength = (this.Length - (2 * this.Radius)) / 2.0f;
            if (allowedLength < 0.0f)
            {
                allowedLength = 0.0f;
            }

            // The circle centres sit at ±allowedLength along Z, which xRotation turns onto the
            // long axis.
            this.upCircle.X = this.currentTransformPosition.X;
            this.upCircle.Y = this.currentTransformPosition.Y;
            this.upCircle.Z = this.currentTransformPosition.Z + allowedLength;
            this.downCircle.X = this.currentTransformPosition.X;
            this.downCircle.Y = this.currentTransformPosition.Y;
            this.downCircle.Z = this.currentTransformPosition.Z - allowedLength;

            lineBatch.DrawCircle(ref this.upCircle, this.Radius, ref this.m, ref this.lineColor);
            lineBatch.DrawCircle(ref this.downCircle, this.Radius, ref this.m, ref this.lineColor);

            // Rebuilds m without xRotation, because the lines and arcs below are laid out along Y
            // directly.
            this.m = Matrix.CreateScale(this.Transform3D.Scale);
            Matrix.Multiply(ref this.m, ref this.rotationMatrix, out this.m);
            Matrix.CreateTranslation(ref this.boxCollider.Center, out this.translationMatrix);
            Matrix.Multiply(ref this.m, ref this.translationMatrix, out this.m);

            // First side line, running along Y from −allowedLength to +allowedLength at Z =
            // −Radius.
            this.secondVertex.X = this.currentTransformPosition.X;
            this.secondVertex.Y = this.currentTransformPosition.Y + allowedLength;
            this.secondVertex.Z = this.currentTransformPosition.Z - this.Radius;
            this.firstVertex.X = this.currentTransformPosition.X;
            this.firstVertex.Y = this.currentTransformPosition.Y - allowedLength;
            this.firstVertex.Z = this.currentTransformPosition.Z - this.Radius;

            // The end points are transformed explicitly because DrawLine takes no matrix, whereas
            // DrawCircle and DrawParabole receive m.
            Vector3.Transform(ref this.secondVertex, ref this.m, out this.secondVertex);
            Vector3.Transform(ref this.firstVertex, ref this.m, out this.firstVertex);

            lineBatch.DrawLine(ref this.firstVertex, ref this.secondVertex, ref this.lineColor);

            // Z of transformVector is never written, so it stays at its initial zero.
            this.transformVector.X = this.currentTransformPosition.X;
            this.transformVector.Y = this.currentTransformPosition.Y + allowedLength;
            // Cap arcs at +allowedLength and −allowedLength, with first angles 0 and Pi, second
            // angle 0, and radius for both size arguments.
            lineBatch.DrawParabole(ref this.transformVector, 0, 0, ref this.m, ref this.lineColor, ref this.radius, ref this.radius);
            this.transformVector.Y = this.currentTransformPosition.Y - allowedLength;
            lineBatch.DrawParabole(ref this.transformVector, MathHelper.Pi, 0, ref this.m, ref this.lineColor, ref this.radius, ref this.radius);

            // Second side line at Z = +Radius, parallel to the first.
            this.secondVertex.X = this.currentTransformPosition.X;
            this.secondVertex.Y = this.currentTransformPosition.Y + allowedLength;
            this.secondVertex.Z = this.currentTransformPosition.Z + this.Radius;
            this.firstVertex.X = this.currentTransformPosition.X;
            this.firstVertex.Y = this.currentTransformPosition.Y - allowedLength;
            this.firstVertex.Z = this.currentTransformPosition.Z + this.Radius;

            Vector3.Transform(ref this.secondVertex, ref this.m, out this.secondVertex);
            Vector3.Transform(ref this.firstVertex, ref this.m, out this.firstVertex);

            lineBatch.DrawLine(ref this.firstVertex, ref this.secondVertex, ref this.lineColor);

            this.transformVector.X = this.currentTransformPosition.X;
            this.transformVector.Y = this.currentTransformPosition.Y + allowedLength;
            // Second pair of cap arcs, with second angle PiOver2 and allowedLength as the last
            // size argument. That argument is passed by ref, so allowedLength must remain a local
            // variable.
            lineBatch.DrawParabole(ref this.transformVector, 0, MathHelper.PiOver2, ref this.m, ref this.lineColor, ref this.radius, ref allowedLength);
            this.transformVector.X = this.currentTransformPosition.X;
            this.transformVector.Y = this.currentTransformPosition.Y - allowedLength;
            lineBatch.DrawParabole(ref this.transformVector, MathHelper.Pi, MathHelper.PiOver2, ref this.m, ref this.lineColor, ref this.radius, ref allowedLength);

            // Lines at X = +Radius and X = −Radius; together with the two above they outline the
            // straight part of the capsule.
            this.secondVertex.X = this.currentTransformPosition.X + this.Radius;
            this.secondVertex.Y = this.currentTransformPosition.Y + allowedLength;
            this.secondVertex.Z = this.currentTransformPosition.Z;
            this.firstVertex.X = this.currentTransformPosition.X + this.Radius;
            this.firstVertex.Y = this.currentTransformPosition.Y - allowedLength;
            this.firstVertex.Z = this.currentTransformPosition.Z;

            Vector3.Transform(ref this.secondVertex, ref this.m, out this.secondVertex);
            Vector3.Transform(ref this.firstVertex, ref this.m, out this.firstVertex);

            lineBatch.DrawLine(ref this.firstVertex, ref this.secondVertex, ref this.lineColor);

            this.secondVertex.X = this.currentTransformPosition.X - this.Radius;
            this.secondVertex.Y = this.currentTransformPosition.Y + allowedLength;
            this.secondVertex.Z = this.currentTransformPosition.Z;
            this.firstVertex.X = this.currentTransformPosition.X - this.Radius;
            this.firstVertex.Y = this.currentTransformPosition.Y - allowedLength;
            this.firstVertex.Z = this.currentTransformPosition.Z;

            Vector3.Transform(ref this.secondVertex, ref this.m, out this.secondVertex);
            Vector3.Transform(ref this.firstVertex, ref this.m, out this.firstVertex);

            lineBatch.DrawLine(ref this.firstVertex, ref this.secondVertex, ref this.lineColor);
        }

        /// <summary>
        /// Clears boundingInitialized so the next Initialize or Update derives the box again from
        /// the model.
        /// </summary>
        protected internal override void ResolveDependencies()
        {
            base.ResolveDependencies();
            this.boundingInitialized = false;
            base.ResolveDependencies();
        }

        /// <summary>
        /// Crear la malla de colisión para la simulación física.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <returns>
        /// New component mesh.
        /// </returns>
        protected internal override PhysicsBody3D CreatePhysicObject(Simulation3D simulation)
        {
            // Length is scaled by the cached Y scale and radius by the cached X scale. For
            // example, Length 2, Radius 0.5 and scale (2, 3, 2) give a capsule of length 6 and
            // radius 1. Position and orientation are read from the transform at creation time.
            return simulation.CreateCapsule(
                this.Transform3D.Position,
                this.Transform3D.Orientation,
                this.Length * this.internalScale.Y,
                this.Radius * this.internalScale.X);
        }

        /// <summary>
        /// Actualiza el componente.
        /// </summary>
        /// <param name="gameTime">El gameTime.</param>
        protected override void Update(TimeSpan gameTime)
        {
            // XAxis turns Y onto X with 90° about Z, ZAxis turns Y onto Z with 90° about X, and
            // YAxis keeps identity.
            if (this.directionChanged)
            {
                switch (this.direction)
                {
                    case AxisDirection.XAxis:
                        this.directionMatrix = Matrix.CreateRotationZ(MathHelper.ToRadians(90));
                        break;
                    case AxisDirection.YAxis:
                        this.directionMatrix = Matrix.Identity;
                        break;
                    case AxisDirection.ZAxis:
                        this.directionMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(90));
                        break;
                }
            }

            // A new directionMatrix only reaches rotationMatrix the next time the orientation
            // branch below runs.
            this.directionChanged = false;

            // Runs first, so the dirty flags raised by a model refresh are handled within this
            // same Update.
            this.BoundingBoxInitialize();
            if (this.positionDirty || this.internalPosition != this.Transform3D.Position)
            {
                this.positionDirty = false;
                this.internalPosition = this.Transform3D.Position;
                // InitialBoundingBox is centred at the origin, so transforming its centre yields
                // the entity's world translation.
                this.localCenter = Vector3.Transform(this.InitialBoundingBox.Center, this.Transform3D.WorldTransform);
                this.boxCollider.Center = this.center + this.localCenter;
            }

            if (this.scaleDirty || this.internalScale != this.Transform3D.Scale)
            {
                this.scaleDirty = false;
                this.internalScale = this.Transform3D.Scale;
                this.CalculateHalfExtent();
                // For example, Radius 0.5, Length 2 and scale (1, 2, 1) give half extents (0.5, 1,
                // 0.5) × scale = (0.5, 2, 0.5).
                this.boxCollider.HalfExtent = this.halfExtent * this.Transform3D.Scale;
            }

            if (this.internalQuaternion != this.Transform3D.Orientation)
            {
                this.internalQuaternion = this.Transform3D.Orientation;
                this.boxCollider.Orientation = this.Transform3D.Orientation;

                // ransform must be fixed rotation axis
                this.rotationMatrix = Matrix.Transform(Matrix.Identity, this.boxCollider.Orientation);
                // Prepends directionMatrix, so the chosen axis is applied before the entity's
                // orientation.
                Matrix.Multiply(ref this.directionMatrix, ref this.rotationMatrix, out this.rotationMatrix);

                Quaternion.CreateFromRotationMatrix(ref this.rotationMatrix, out this.internalQuaternion);
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // Builds the box once at startup; Update calls the same method again to handle
            // refreshes.
            this.BoundingBoxInitialize();
        }

        private void BoundingBoxInitialize()
        {
            // Runs when the box has never been built, or when the model reports that its bounding
            // box was refreshed.
            if (!this.boundingInitialized || (this.Model != null && this.Model.BoundingBoxRefreshed))
            {
                this.internalScale = this.Transform3D.Scale;
                Vector3[] array = this.Model.BoundingBox.GetCorners();
                // Length comes from the Y span of the corners and radius from half the Z span.
                // Both setters also mark scale dirty.
                this.CalculateLength(ref array);
                this.CalculateRadius(ref array);
                this.CalculateHalfExtent();
                // The box starts at the origin with identity orientation; Update moves and orients
                // it afterwards.
                this.InitialBoundingBox = new BoundingOrientedBox(Vector3.Zero, this.halfExtent, Quaternion.Identity);

                // Bounding
                this.boxCollider = this.InitialBoundingBox;
                // A zero quaternion never equals a unit orientation, so the next Update re-orients
                // the box.
                this.internalQuaternion = default(Quaternion);
                this.localCenter = this.boxCollider.Center;
                this.halfExtent = this.boxCollider.HalfExtent;
                this.boundingInitialized = true;
                // Forces the next Update to place and size the box even if the transform has not
                // changed.
                this.positionDirty = true;
                this.scaleDirty = true;
            }
        }

        private void CalculateHalfExtent()
        {
            // The Y extent starts as Length and is then halved, e.g.
            // Length 1 gives 1 / 2 = 0.5.
            this.halfExtent = new Vector3(this.Radius, this.Length, this.Radius);
            this.halfExtent.Y = this.halfExtent.Y / 2.0f;
        }

        /// <summary>
        /// Returns the Y span over the first eight corners. For example, Y values from −1 to 2 give
        /// a length of 3.
        /// </summary>
        private void CalculateLength(ref Vector3[] array)
        {
            float min = float.MaxValue;
            float max = float.MinValue;

            for (int i = 0; i < 8; i++)
            {
                min = Math.Min(min, array[i].Y);
                max = Math.Max(max, array[i].Y);
            }

            this.Length = Math.Abs(min - max);
        }

        /// <summary>
        /// Uses only Z, taking half its span as the radius. For example, Z from −0.5 to 0.5 gives
        /// 0.5; X is ignored.
        /// </summary>
        private void CalculateRadius(ref Vector3[] array)
        {
            float min = float.MaxValue;
            float max = float.MinValue;

            for (int i = 0; i < 8; i++)
            {
                min = Math.Min(min, array[i].Z);
                max = Math.Max(max, array[i].Z);
            }

            this.Radius = Math.Abs(min - max) / 2.0f;
        }
    }
}
