using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Base of the light components. The render manager collects the lights of the scene; a
    /// camera with a light pre-pass draws each enabled light that its frustum meets, as a volume
    /// mesh lit by the lighting material.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class LightProperties : Component
    {
        /// <summary>
        /// The transform of the light.
        /// </summary>
        [RequiredComponent]
        protected Transform3D transform;

        /// <summary>
        /// The material that draws the light volume.
        /// </summary>
        protected LPPLightingMaterial lightMaterial;

        /// <summary>
        /// The light color as red, green and blue from 0 to 1.
        /// </summary>
        protected Vector3 colorVector;

        /// <summary>
        /// The light color.
        /// </summary>
        [DataMember]
        private Color color;

        /// <summary>
        /// Gets or sets the light color.
        /// </summary>
        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                this.color = value;
                Vector4 vector = value.ToVector4();
                this.colorVector = new Vector3(vector.X, vector.Y, vector.Z);
            }
        }

        /// <summary>
        /// Gets or sets the light intensity.
        /// </summary>
        [DataMember]
        public float Intensity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the light is drawn.
        /// </summary>
        [DataMember]
        public bool IsLightEnabled { get; set; }

        /// <summary>
        /// Gets the mesh of the volume the light covers.
        /// </summary>
        protected internal abstract Mesh MeshVolume { get; }

        /// <summary>
        /// Checks whether the light meets the frustum of a camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>True if the light must be drawn for the camera.</returns>
        public abstract bool CameraFrustumIntersection(Camera camera);

        /// <summary>
        /// Draws the light volume into the lighting target of the current camera.
        /// </summary>
        public abstract void Draw();

        /// <summary>
        /// Sets the default values: an enabled white light of intensity 1.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Color = Color.White;
            this.Intensity = 1;
            this.IsLightEnabled = true;
        }

        /// <summary>
        /// Creates the lighting material.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The color vector is rebuilt, because a deserialized color skips the setter.
            this.Color = this.color;
            this.lightMaterial = new LPPLightingMaterial();
            this.lightMaterial.Initialize(this.Assets);
        }
    }
}
