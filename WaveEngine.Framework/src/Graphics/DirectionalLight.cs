using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// DirectionalLight entity decorator
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class DirectionalLight : BaseDecorator
    {
        /// <summary>
        /// Gets or sets the DirectionalLight intensity.
        /// </summary>
        /// <value>
        /// The Directional light intensity.
        /// </value>
        public float Intensity
        {
            get { return this.Entity.FindComponent<DirectionalLightProperties>().Intensity; }
            set { this.Entity.FindComponent<DirectionalLightProperties>().Intensity = value; }
        }

        /// <summary>
        /// Gets or sets the directional light color.
        /// </summary>
        public Color Color
        {
            get { return this.Entity.FindComponent<DirectionalLightProperties>().Color; }
            set { this.Entity.FindComponent<DirectionalLightProperties>().Color = value; }
        }

        /// <summary>
        /// Gets the DirectionalLight direction.
        /// </summary>
        /// <value>
        /// The DirectionalLight direction.
        /// </value>
        public Vector3 Direction
        {
            // Read-only here; it follows the transform's orientation.
            get { return this.Entity.FindComponent<DirectionalLightProperties>().Direction; }
        }
        
        /// <summary>
        /// Gets or sets the lens flare.
        /// </summary>
        /// <value>The lens flare.</value>
        public LensFlare LensFlare
        {
            get { return this.Entity.FindComponent<LensFlare>(); }
            // Any existing flare is replaced. A LensFlareBehavior is added only if none exists; an
            // existing one has its dependencies refreshed, so the entity never gets two.
            set
            {
                this.Entity.RemoveComponent<LensFlare>();
                this.Entity.AddComponent(value);
                if (this.Entity.FindComponent<LensFlareBehavior>() != null)
                {
                    this.Entity.RefreshDependencies();
                }
                else
                {
                    this.Entity.AddComponent(new LensFlareBehavior());
                }
            }
        }

        /// <summary>
        /// Places the light at (40, 40, 40). DirectionalLightRenderer uses this position for its
        /// debug line.
        /// </summary>
        public DirectionalLight(string name, Vector3 direction)
            : this(name, new Vector3(40), direction)
        {
        }

        public DirectionalLight(string name, Vector3 position, Vector3 direction)
        {
            this.entity = new Entity(name)
                .AddComponent(new Transform3D() { Position = position, Rotation = direction })
                .AddComponent(new DirectionalLightProperties());
        }
    }
}
