/*
 * Builds an entity with a transform at the given position and a SpotLightProperties component,
 * then exposes color, intensity and position by looking those components up on each access. The
 * lens flare setter removes any existing LensFlare and adds the new one. If a LensFlareBehavior is
 * already present, it refreshes the entity's dependencies so the behavior finds the new flare;
 * otherwise it adds a new LensFlareBehavior.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class SpotLight : BaseDecorator
    {
        public Color Color
        {
            get { return this.Entity.FindComponent<SpotLightProperties>().Color; }
            set { this.Entity.FindComponent<SpotLightProperties>().Color = value; }
        }

        public float Intensity
        {
            get { return this.Entity.FindComponent<SpotLightProperties>().Intensity; }
            set { this.Entity.FindComponent<SpotLightProperties>().Intensity = value; }
        }

        public Vector3 Position
        {
            get { return this.Entity.FindComponent<Transform3D>().Position; }
            set { this.Entity.FindComponent<Transform3D>().Position = value; }
        }
        
        /// <summary>
        /// Gets or sets the lens flare.
        /// </summary>
        /// <value>The lens flare.</value>
        public LensFlare LensFlare
        {
            get { return this.Entity.FindComponent<LensFlare>(); }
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

        public SpotLight(string name, Vector3 position)
        {
            // No rotation is set here. SpotLightProperties.Direction turns local down by the
            // transform's orientation, so the orientation set later decides where the light
            // points.
            this.entity = new Entity(name)
                .AddComponent(new Transform3D() { Position = position })
                .AddComponent(new SpotLightProperties());
        }
    }
}
