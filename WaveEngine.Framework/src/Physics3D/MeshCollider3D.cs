/*
 * Builds collision shapes from the meshes of the model component, one shape per mesh that has
 * geometry, all attached to the one rigid body. The shapes are rebuilt when the model refreshes
 * and rescaled when the entity's scale changes. Each shape is sized by Size times its bone's
 * scale, and placed by its bone's translation and rotation combined with the collider's offset.
 * The colliders array is indexed like the model's meshes, and RefreshShapeDimensions and
 * RefreshHierarchyTransform do nothing while it is null.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Class used to handle a Mesh shape as physic body.
    /// </summary>
    [AllowMultipleInstances]
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class MeshCollider3D : Collider3D<IMeshColliderShape3D>
    {
        #region private attributes

        [DataMember]
        private Vector3 size;
        [DataMember]
        private Quaternion orientationOffset;
        /// <summary>
        /// One slot per model mesh; a mesh without primitives or vertices leaves its slot null. The
        /// array is null after DeleteColliders until the shapes are rebuilt.
        /// </summary>
        private IMeshColliderShape3D[] colliders = null;

        [RequiredComponent(false)]
        private BaseModel model = null;
        [DataMember]
        private bool isConvex;

        #endregion

        #region Properties

        ///<summary>
        /// Gets or sets if the mesh collider is convex.
        ///</summary>
        public bool IsConvex
        {
            get
            {
                return this.isConvex;
            }

            set
            {
                // Read only when shapes are created, so a change affects the next rebuild, not the
                // current shapes.
                this.isConvex = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of shape.
        /// </summary>
        public Vector3 Size
        {
            get
            {
                return this.size;
            }

            set
            {
                this.size = value;
                this.RefreshShapeDimensions();
            }
        }

        /// <summary>
        /// Gets or sets the orientation offset of shape.
        /// </summary>
        [DontRenderProperty]
        public Quaternion OrientationOffset
        {
            get
            {
                return this.orientationOffset;
            }

            set
            {
                this.orientationOffset = value;
                this.RefreshHierarchyTransform();
            }
        }

        /// <summary>
        /// Gets or sets the Orientation offset as a UVW rotation vector
        /// </summary>
        [RenderProperty(typeof(Vector3RadianToDegreeConverter))]
        public Vector3 RotationOffset
        {
            get => Quaternion.ToEuler(this.orientationOffset);
            set { this.OrientationOffset = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z); }
        }
        #endregion

        #region Initialize

        /// <inheritdoc />
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.size = Vector3.One;
            this.orientationOffset = Quaternion.Identity;
        }

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();
            // Unsubscribing first keeps a single subscription if Initialize runs more than once.
            this.transform3D.ScaleChanged -= this.OnScaleChanged;
            this.transform3D.ScaleChanged += this.OnScaleChanged;
        }
        #endregion

        #region	Initialize collider

        /// <inheritdoc />
        protected override void AddShapeToRigidBody()
        {
            // Registers every per-mesh shape on the body instead of a single shape.
            for (var i = 0; i < this.colliders.Length; i++)
            {
                this.physicBody.InternalBody.AddColliderShape(this.colliders[i]);
            }
        }

        protected override void BaseCreateColliderShape()
        {
            this.RefreshRigidBody();
            this.InternalColliderShape = this.CreateColliderShape3D();
            if (this.InternalColliderShape != null)
            {
                // Shapes are added now only if the rigid body already exists.
                if (this.physicBody != null && this.physicBody.InternalBody != null)
                {
                    this.AddShapeToRigidBody();
                }

                // Reassigning Offset runs its setter with the current value.
                this.Offset = this.offset;
                for (var i = 0; i < this.colliders.Length; i++)
                {
                    if (this.colliders[i] != null)
                    {
                        // Mesh shapes take the entity's scale through LocalScaling, which is set
                        // before sizes and offsets are refreshed.
                        this.colliders[i].LocalScaling = this.transform3D.Scale;
                    }
                }

                this.RefreshShapeDimensions();
            }
        }

        /// <inheritdoc />
        protected override IMeshColliderShape3D CreateColliderShape3D_T()
        {
            // The array length matches MeshCount, which the refresh methods rely on when indexing
            // by mesh.
            this.colliders = new IMeshColliderShape3D[this.model.MeshCount];
            IMeshColliderShape3D shape = null;
            for (var i = 0; i < this.model.MeshCount; i++)
            {
                var mesh = this.model.Meshes.ElementAt(i);
                if (mesh.NumPrimitives != 0 && mesh.NumVertices != 0)
                {
                    // Example: for three meshes with the middle one empty, colliders becomes [s0,
                    // null, s2] and s2 is returned. The return value is the last shape made, or
                    // null when every mesh is empty.
                    shape = this.Owner.Scene.PhysicsManager.Simulation3D.CreateColliderShape<IMeshColliderShape3D>(mesh, this.isConvex);
                    this.colliders[i] = shape;
                }
            }

            return shape;
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            base.Dispose();
            if (this.transform3D != null)
            {
                // Stops listening for scale changes once disposed.
                this.transform3D.ScaleChanged -= this.OnScaleChanged;
            }
        }

        protected override void OnModelRefreshed()
        {
            // Old shapes are removed and disposed before new ones are built from the updated
            // meshes.
            this.DeleteColliders();
            this.BaseCreateColliderShape();
        }

        /// <summary>
        /// Handles the ScaleChanged event of the Transform3D control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnScaleChanged(object sender, EventArgs e)
        {
            if (this.colliders != null)
            {
                for (var i = 0; i < this.colliders.Length; i++)
                {
                    if (this.colliders[i] != null)
                    {
                        // Same scaling step as BaseCreateColliderShape; sizes and transforms are
                        // recomputed afterwards.
                        this.colliders[i].LocalScaling = this.transform3D.Scale;
                    }
                }
            }

            // Runs even when no shapes exist; RefreshShapeDimensions then does nothing.
            this.RefreshShapeDimensions();
        }

        /// <summary>
        /// Deletes the colliders.
        /// </summary>
        private void DeleteColliders()
        {
            if (this.colliders != null)
            {
                foreach (var collider in this.colliders)
                {
                    if (collider != null)
                    {
                        if (this.physicBody != null && this.physicBody.InternalBody != null)
                        {
                            // Each shape is detached from the body, when there is one, before it
                            // is disposed.
                            this.physicBody.InternalBody.RemoveColliderShape(collider);
                        }

                        collider.Dispose();
                    }
                }
            }

            // Nulling the array makes the refresh methods and the scale handler skip until the
            // shapes are rebuilt.
            this.colliders = null;
        }
        #endregion

        #region Position and size methods

        /// <inheritdoc />
        protected override void RefreshShapeDimensions()
        {
            if (this.colliders != null)
            {
                // A missing model is treated like one with no meshes, so sizing is skipped.
                if (this.model?.MeshCount > 0)
                {
                    for (var i = 0; i < this.model.MeshCount; i++)
                    {
                        var collider = this.colliders[i];
                        if (collider != null)
                        {
                            var mySize = this.size;
                            var bone = model.GetBoneByMeshIndex(i);
                            if (bone != null)
                            {
                                // Example: Size (1, 1, 1) and a bone scale of (2, 2, 2) give a
                                // collider size of (2, 2, 2).
                                mySize = mySize * bone.AbsoluteTransform.Scale;
                            }

                            collider.Size = mySize;
                        }
                    }
                }

                this.RefreshHierarchyTransform();
            }
        }

        /// <inheritdoc />
        protected override void RefreshHierarchyTransform()
        {
            // Without shapes or a model there is nothing to place.
            if (this.colliders == null || this.model == null)
            {
                return;
            }

            // The collider's own offset and orientation, shared by every mesh.
            var boneTransform = this.RefreshOffsetTransform(this.offset, this.orientationOffset, false);

            for (var i = 0; i < this.model.MeshCount; i++)
            {
                var collider = this.colliders[i];
                if (collider != null)
                {
                    var bone = this.model.GetBoneByMeshIndex(i);
                    if (bone != null)
                    {
                        var translation = bone.AbsoluteTransform.Translation;
                        var rotation = bone.AbsoluteTransform.Orientation;
                        // Only the bone's translation and rotation are used; its scale is already
                        // folded into Size by RefreshShapeDimensions.
                        this.OffsetTransform = Matrix.CreateFromTRS(translation, rotation, Vector3.One);
                    }
                    else
                    {
                        this.OffsetTransform = Matrix.Identity;
                    }

                    // this.OffsetTransform is overwritten for each mesh, so after the loop it
                    // holds the last non-null collider's bone transform. The bone placement is
                    // applied first, then the collider offset.
                    collider.OffsetTransform = this.OffsetTransform * boneTransform;
                }
            }
        }
        #endregion
    }
}
