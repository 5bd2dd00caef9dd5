using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Position, orientation and scale of an entity. The local values are relative to the
    /// transform of the parent entity; the world values combine them with every ancestor's:
    /// world = scale * rotation * translation * parent world.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class Transform3D : Component
    {
        /// <summary>
        /// Instances counter, used for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// The local position.
        /// </summary>
        private Vector3 localPosition;

        /// <summary>
        /// The local orientation.
        /// </summary>
        private Quaternion localOrientation;

        /// <summary>
        /// The local rotation as Euler angles, kept with the orientation so a value set is read
        /// back unchanged.
        /// </summary>
        private Vector3 localRotation;

        /// <summary>
        /// The local scale.
        /// </summary>
        private Vector3 localScale;

        /// <summary>
        /// The local transform matrix.
        /// </summary>
        private Matrix localTransform;

        /// <summary>
        /// The world transform matrix.
        /// </summary>
        private Matrix worldTransform;

        /// <summary>
        /// The inverse of the world transform matrix.
        /// </summary>
        private Matrix worldInverseTransform;

        /// <summary>
        /// Whether the local matrix must be rebuilt.
        /// </summary>
        private bool localDirty;

        /// <summary>
        /// Whether the world matrix must be rebuilt.
        /// </summary>
        private bool worldDirty;

        /// <summary>
        /// Whether the inverse world matrix must be rebuilt.
        /// </summary>
        private bool worldInverseDirty;

        /// <summary>
        /// Occurs when the world position changes.
        /// </summary>
        public event EventHandler PositionChanged;

        /// <summary>
        /// Occurs when the world orientation changes.
        /// </summary>
        public event EventHandler OrientationChanged;

        /// <summary>
        /// Occurs when the world scale changes.
        /// </summary>
        public event EventHandler ScaleChanged;

        /// <summary>
        /// Occurs when the world transform changes.
        /// </summary>
        public event EventHandler TransformChanged;

        /// <summary>
        /// Occurs when the local transform changes.
        /// </summary>
        public event EventHandler LocalTransformChanged;

        /// <summary>
        /// Occurs when the local position changes.
        /// </summary>
        public event EventHandler LocalPositionChanged;

        /// <summary>
        /// Occurs when the local orientation changes.
        /// </summary>
        public event EventHandler LocalOrientationChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Transform3D"/> class.
        /// </summary>
        public Transform3D()
            : this("Transform3D" + instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Transform3D"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected Transform3D(string name)
            : base(name)
        {
            instances++;
        }

        /// <summary>
        /// Gets or sets the local position.
        /// </summary>
        [DataMember]
        public Vector3 LocalPosition
        {
            get
            {
                return this.localPosition;
            }

            set
            {
                this.localPosition = value;
                this.localDirty = true;
                this.OnLocalChanged(this.LocalPositionChanged);
                this.OnWorldChanged(true, false, false);
            }
        }

        /// <summary>
        /// Gets or sets the local orientation.
        /// </summary>
        [DataMember]
        public Quaternion LocalOrientation
        {
            get
            {
                return this.localOrientation;
            }

            set
            {
                this.localOrientation = value;
                this.localRotation = Quaternion.ToEuler(value);
                this.localDirty = true;
                this.OnLocalChanged(this.LocalOrientationChanged);
                this.OnWorldChanged(false, true, false);
            }
        }

        /// <summary>
        /// Gets or sets the local rotation, as Euler angles in radians (X around the X axis, Y
        /// around the Y axis, Z around the Z axis).
        /// </summary>
        [RenderProperty(typeof(Vector3RadianToDegreeConverter))]
        public Vector3 LocalRotation
        {
            get
            {
                return this.localRotation;
            }

            set
            {
                this.localOrientation = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
                this.localRotation = value;
                this.localDirty = true;
                this.OnLocalChanged(this.LocalOrientationChanged);
                this.OnWorldChanged(false, true, false);
            }
        }

        /// <summary>
        /// Gets or sets the local scale.
        /// </summary>
        [DataMember]
        public Vector3 LocalScale
        {
            get
            {
                return this.localScale;
            }

            set
            {
                this.localScale = value;
                this.localDirty = true;
                this.OnLocalChanged(null);
                this.OnWorldChanged(false, false, true);
            }
        }

        /// <summary>
        /// Gets or sets the world position.
        /// </summary>
        [DontRenderProperty]
        public Vector3 Position
        {
            get
            {
                return this.WorldTransform.Translation;
            }

            set
            {
                Transform3D parent = this.ParentTransform;
                this.LocalPosition = parent == null ? value : Vector3.Transform(value, parent.WorldInverseTransform);
            }
        }

        /// <summary>
        /// Gets or sets the world orientation.
        /// </summary>
        [DontRenderProperty]
        public Quaternion Orientation
        {
            get
            {
                Transform3D parent = this.ParentTransform;
                return parent == null ? this.localOrientation : parent.Orientation * this.localOrientation;
            }

            set
            {
                Transform3D parent = this.ParentTransform;
                this.LocalOrientation = parent == null ? value : Quaternion.Inverse(parent.Orientation) * value;
            }
        }

        /// <summary>
        /// Gets or sets the world rotation, as Euler angles in radians.
        /// </summary>
        [DontRenderProperty]
        public Vector3 Rotation
        {
            get
            {
                return this.ParentTransform == null ? this.localRotation : Quaternion.ToEuler(this.Orientation);
            }

            set
            {
                if (this.ParentTransform == null)
                {
                    this.LocalRotation = value;
                }
                else
                {
                    this.Orientation = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
                }
            }
        }

        /// <summary>
        /// Gets or sets the world scale: the local scale times the parent's, axis by axis.
        /// </summary>
        [DontRenderProperty]
        public Vector3 Scale
        {
            get
            {
                Transform3D parent = this.ParentTransform;
                return parent == null ? this.localScale : parent.Scale * this.localScale;
            }

            set
            {
                Transform3D parent = this.ParentTransform;
                this.LocalScale = parent == null ? value : value / parent.Scale;
            }
        }

        /// <summary>
        /// Gets the local transform matrix.
        /// </summary>
        [DontRenderProperty]
        public Matrix LocalTransform
        {
            get
            {
                if (this.localDirty)
                {
                    this.localTransform = Matrix.CreateFromTRS(this.localPosition, this.localOrientation, this.localScale);
                    this.localDirty = false;
                }

                return this.localTransform;
            }
        }

        /// <summary>
        /// Gets the world transform matrix.
        /// </summary>
        [DontRenderProperty]
        public Matrix WorldTransform
        {
            get
            {
                if (this.worldDirty || this.localDirty)
                {
                    Transform3D parent = this.ParentTransform;
                    this.worldTransform = parent == null ? this.LocalTransform : this.LocalTransform * parent.WorldTransform;
                    this.worldDirty = false;
                    this.worldInverseDirty = true;
                }

                return this.worldTransform;
            }
        }

        /// <summary>
        /// Gets the inverse of the world transform matrix.
        /// </summary>
        [DontRenderProperty]
        public Matrix WorldInverseTransform
        {
            get
            {
                Matrix world = this.WorldTransform;
                if (this.worldInverseDirty)
                {
                    Matrix.Invert(ref world, out this.worldInverseTransform);
                    this.worldInverseDirty = false;
                }

                return this.worldInverseTransform;
            }
        }

        /// <summary>
        /// Gets the transform of the parent entity, if any.
        /// </summary>
        internal Transform3D ParentTransform
        {
            get
            {
                return (this.Owner != null && this.Owner.Parent != null) ? this.Owner.Parent.FindComponent<Transform3D>(false) : null;
            }
        }

        /// <summary>
        /// Turns the transform so that its forward direction points to a world position, with
        /// the world up direction as up.
        /// </summary>
        /// <param name="target">The world position to look at.</param>
        public void LookAt(Vector3 target)
        {
            Vector3 position = this.Position;
            if (position == target)
            {
                return;
            }

            Matrix view = Matrix.CreateLookAt(position, target, Vector3.Up);
            Matrix world;
            Matrix.Invert(ref view, out world);
            this.Orientation = world.Orientation;
        }

        /// <summary>
        /// Sets the default values: origin, no rotation and unit scale.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.localPosition = Vector3.Zero;
            this.localOrientation = Quaternion.Identity;
            this.localRotation = Vector3.Zero;
            this.localScale = Vector3.One;
            this.localDirty = true;
            this.worldDirty = true;
            this.worldInverseDirty = true;
        }

        /// <summary>
        /// Raises the local change events.
        /// </summary>
        /// <param name="specific">The event of the changed value, or null.</param>
        private void OnLocalChanged(EventHandler specific)
        {
            if (specific != null)
            {
                specific(this, EventArgs.Empty);
            }

            if (this.LocalTransformChanged != null)
            {
                this.LocalTransformChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Marks the world values stale and raises the world change events on this transform and
        /// on the transforms of the descendants.
        /// </summary>
        /// <param name="position">Whether the world position changed.</param>
        /// <param name="orientation">Whether the world orientation changed.</param>
        /// <param name="scale">Whether the world scale changed.</param>
        private void OnWorldChanged(bool position, bool orientation, bool scale)
        {
            this.worldDirty = true;
            this.worldInverseDirty = true;

            if (position && this.PositionChanged != null)
            {
                this.PositionChanged(this, EventArgs.Empty);
            }

            if (orientation && this.OrientationChanged != null)
            {
                this.OrientationChanged(this, EventArgs.Empty);
            }

            if (scale && this.ScaleChanged != null)
            {
                this.ScaleChanged(this, EventArgs.Empty);
            }

            if (this.TransformChanged != null)
            {
                this.TransformChanged(this, EventArgs.Empty);
            }

            if (this.Owner != null)
            {
                // A parent change moves the children, and turns or scales them when the parent
                // turned or scaled.
                foreach (Entity child in this.Owner.ChildEntities)
                {
                    Transform3D childTransform = child.FindComponent<Transform3D>(false);
                    if (childTransform != null)
                    {
                        childTransform.OnWorldChanged(true, orientation, scale);
                    }
                }
            }
        }
    }
}
