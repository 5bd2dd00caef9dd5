using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// The transform of a 2D entity. It is a <see cref="Transform3D"/> whose X and Y are the 2D
    /// position, whose Z is the draw order and whose rotation turns around the Z axis. It also
    /// holds the rectangle of the drawn element and its origin, a fraction of that rectangle.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class Transform2D : Transform3D
    {
        /// <summary>
        /// Instances counter, used for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// The rectangle of the drawn element.
        /// </summary>
        private RectangleF rectangle;

        /// <summary>
        /// The origin, as a fraction of the rectangle.
        /// </summary>
        private Vector2 origin;

        /// <summary>
        /// The transform mode.
        /// </summary>
        private TransformMode transformMode;

        /// <summary>
        /// The screen position kept while the transform is in <see cref="TransformMode.Screen"/>.
        /// </summary>
        private Vector2 screenPosition;

        /// <summary>
        /// Occurs when the rectangle changes.
        /// </summary>
        public event EventHandler RectangleChanged;

        /// <summary>
        /// Occurs when the origin changes.
        /// </summary>
        public event EventHandler OriginChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Transform2D"/> class.
        /// </summary>
        public Transform2D()
            : base("Transform2D" + instances)
        {
            instances++;
        }

        /// <summary>
        /// The space the position of the transform is given in.
        /// </summary>
        public enum TransformMode
        {
            /// <summary>
            /// The position is in the world, relative to the parent.
            /// </summary>
            Local,

            /// <summary>
            /// The position is a screen position, placed in the world by the active 2D camera.
            /// </summary>
            Screen,
        }

        /// <summary>
        /// Gets this transform as a <see cref="Transform3D"/>, with the 3D position, orientation
        /// and scale.
        /// </summary>
        [DontRenderProperty]
        public Transform3D Transform3D
        {
            get { return this; }
        }

        /// <summary>
        /// Gets or sets the transform mode. In <see cref="TransformMode.Screen"/> the current
        /// position is kept as a screen position.
        /// </summary>
        [DontRenderProperty]
        public TransformMode TranformMode
        {
            get
            {
                return this.transformMode;
            }

            set
            {
                if (value == TransformMode.Screen)
                {
                    this.screenPosition = this.Position;
                }

                this.transformMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the local position.
        /// </summary>
        public new Vector2 LocalPosition
        {
            get
            {
                Vector3 position = base.LocalPosition;
                return new Vector2(position.X, position.Y);
            }

            set
            {
                base.LocalPosition = new Vector3(value.X, value.Y, base.LocalPosition.Z);
            }
        }

        /// <summary>
        /// Gets or sets the local X.
        /// </summary>
        [DontRenderProperty]
        public float LocalX
        {
            get { return base.LocalPosition.X; }
            set { this.LocalPosition = new Vector2(value, this.LocalPosition.Y); }
        }

        /// <summary>
        /// Gets or sets the local Y.
        /// </summary>
        [DontRenderProperty]
        public float LocalY
        {
            get { return base.LocalPosition.Y; }
            set { this.LocalPosition = new Vector2(this.LocalPosition.X, value); }
        }

        /// <summary>
        /// Gets or sets the local draw order, the local Z.
        /// </summary>
        public float LocalDrawOrder
        {
            get
            {
                return base.LocalPosition.Z;
            }

            set
            {
                Vector3 position = base.LocalPosition;
                position.Z = value;
                base.LocalPosition = position;
            }
        }

        /// <summary>
        /// Gets or sets the local rotation around the Z axis, in radians.
        /// </summary>
        [RenderProperty(typeof(FloatRadianToDegreeConverter))]
        public new float LocalRotation
        {
            get { return base.LocalRotation.Z; }
            set { base.LocalRotation = new Vector3(0, 0, value); }
        }

        /// <summary>
        /// Gets or sets the local scale.
        /// </summary>
        public new Vector2 LocalScale
        {
            get
            {
                Vector3 scale = base.LocalScale;
                return new Vector2(scale.X, scale.Y);
            }

            set
            {
                base.LocalScale = new Vector3(value.X, value.Y, base.LocalScale.Z);
            }
        }

        /// <summary>
        /// Gets or sets the local X scale.
        /// </summary>
        [DontRenderProperty]
        public float LocalXScale
        {
            get { return base.LocalScale.X; }
            set { this.LocalScale = new Vector2(value, this.LocalScale.Y); }
        }

        /// <summary>
        /// Gets or sets the local Y scale.
        /// </summary>
        [DontRenderProperty]
        public float LocalYScale
        {
            get { return base.LocalScale.Y; }
            set { this.LocalScale = new Vector2(this.LocalScale.X, value); }
        }

        /// <summary>
        /// Gets or sets the world position.
        /// </summary>
        [DontRenderProperty]
        public new Vector2 Position
        {
            get
            {
                Vector3 position = base.Position;
                return new Vector2(position.X, position.Y);
            }

            set
            {
                base.Position = new Vector3(value.X, value.Y, base.Position.Z);
            }
        }

        /// <summary>
        /// Gets or sets the world X.
        /// </summary>
        [DontRenderProperty]
        public float X
        {
            get { return base.Position.X; }
            set { this.Position = new Vector2(value, this.Position.Y); }
        }

        /// <summary>
        /// Gets or sets the world Y.
        /// </summary>
        [DontRenderProperty]
        public float Y
        {
            get { return base.Position.Y; }
            set { this.Position = new Vector2(this.Position.X, value); }
        }

        /// <summary>
        /// Gets or sets the draw order, the world Z.
        /// </summary>
        [DontRenderProperty]
        public float DrawOrder
        {
            get
            {
                return base.Position.Z;
            }

            set
            {
                Vector3 position = base.Position;
                position.Z = value;
                base.Position = position;
            }
        }

        /// <summary>
        /// Gets or sets the world rotation around the Z axis, in radians.
        /// </summary>
        [DontRenderProperty]
        public new float Rotation
        {
            get { return base.Rotation.Z; }
            set { base.Rotation = new Vector3(0, 0, value); }
        }

        /// <summary>
        /// Gets or sets the world scale.
        /// </summary>
        [DontRenderProperty]
        public new Vector2 Scale
        {
            get
            {
                Vector3 scale = base.Scale;
                return new Vector2(scale.X, scale.Y);
            }

            set
            {
                base.Scale = new Vector3(value.X, value.Y, base.Scale.Z);
            }
        }

        /// <summary>
        /// Gets or sets the world X scale.
        /// </summary>
        [DontRenderProperty]
        public float XScale
        {
            get { return base.Scale.X; }
            set { this.Scale = new Vector2(value, this.Scale.Y); }
        }

        /// <summary>
        /// Gets or sets the world Y scale.
        /// </summary>
        [DontRenderProperty]
        public float YScale
        {
            get { return base.Scale.Y; }
            set { this.Scale = new Vector2(this.Scale.X, value); }
        }

        /// <summary>
        /// Gets or sets the rectangle of the drawn element, in local units.
        /// </summary>
        [DontRenderProperty]
        public RectangleF Rectangle
        {
            get
            {
                return this.rectangle;
            }

            set
            {
                this.rectangle = value;
                if (this.RectangleChanged != null)
                {
                    this.RectangleChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the origin, as a fraction of the rectangle: (0, 0) is the top left corner
        /// and (0.5, 0.5) the centre.
        /// </summary>
        [DataMember]
        public Vector2 Origin
        {
            get
            {
                return this.origin;
            }

            set
            {
                this.origin = value;
                if (this.OriginChanged != null)
                {
                    this.OriginChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Places the transform in the world at its screen position, seen through a camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public void UpdateScreenPosition(Camera2D camera)
        {
            Vector3 screen = new Vector3(this.screenPosition.X, this.screenPosition.Y, 0);
            Vector3 world;
            camera.Unproject(ref screen, out world);
            this.Position = new Vector2(world.X, world.Y);
        }

        /// <summary>
        /// Registers the transform with the active 2D camera, which places it while its mode is
        /// <see cref="TransformMode.Screen"/>.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.EntityManager.AnchorList.Add(this);
        }

        /// <summary>
        /// Unregisters the transform from the active 2D camera.
        /// </summary>
        protected override void Removed()
        {
            base.Removed();

            if (this.EntityManager != null)
            {
                this.EntityManager.AnchorList.Remove(this);
            }
        }

        /// <summary>
        /// Sets the default values: an empty rectangle, origin at the top left corner.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.rectangle = RectangleF.Empty;
            this.origin = Vector2.Zero;
            this.transformMode = TransformMode.Local;
        }
    }
}
