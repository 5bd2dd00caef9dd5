using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Sweep ray casting using local transform like a slingshot.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class SweepTestEmitter : Behavior
    {
        /// <summary>
        /// The transform supplies the sweep direction and the origin of the drawn guide line.
        /// </summary>
        [RequiredComponent]
        private Transform3D transform;

        /// <summary>
        /// Not strictly required, yet Update calls into it every frame, so a missing collider fails
        /// there.
        /// </summary>
        [RequiredComponent(false)]
        private Collider3D collider;

        /// <summary>
        /// Gets or sets the object category mask of this ray test..
        /// </summary>        
        [DataMember]
        [RenderPropertyAsBitwise(16)]
        public CollisionCategory3D Mask { get; set; }

        /// <summary>
        /// Gets or sets the distance in meters.
        /// </summary>
        /// <value>The distance.</value>
        [DataMember]
        public float Distance { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all hits are collected.
        /// </summary>
        [DataMember]
        public bool All { get; set; }

        /// <summary>
        /// Defines the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.Distance = 10.0f;
            // Sets the low sixteen category bits, matching the sixteen flags the editor renders,
            // so by default every category is tested.
            this.Mask = (CollisionCategory3D)0xFFFF;
        }

        /// <summary>
        /// Override this method in order to initialize the instance of the class.
        /// This method is invoked one time only and before the first call to the method Update().
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Update logic.
        /// </summary>
        /// <param name="gameTime">Current game time.</param>
        protected override void Update(System.TimeSpan gameTime)
        {
            // Normalized so the single-hit sweep gets a unit direction; Distance alone then sets
            // the sweep length.
            Vector3 forward = this.transform.WorldTransform.Forward;
            forward.Normalize();

            if (this.All)
            {
                var results = new List<HitResult3D>();
                // Like the single-hit branch, this passes the normalized copy of the forward vector.
                this.collider.SweepTestAll(forward, this.Distance, results, this.Mask);
                
                foreach (var hit in results)
                {
                    this.DrawHit(hit);
                }
            }
            else
            {
                var result = this.collider.SweepTest(forward, this.Distance, this.Mask);
                this.DrawHit(result);
            }

            // The guide line is drawn every frame whether or not anything was hit, so the sweep
            // range stays visible.
            var lineColor = Color.Black;
            var layer = this.RenderManager.FindLayer(DefaultLayers.Opaque);
            var lineBatch = layer.LineBatch3D;
            lineBatch.DrawLine(this.transform.Position, this.transform.Position + (forward * this.Distance), lineColor);
        }

        /// <summary>
        /// Draws a RayHit.
        /// </summary>
        /// <param name="hit">The RayHit.</param>
        private void DrawHit(HitResult3D hit)
        {
            var layer = this.RenderManager.FindLayer(DefaultLayers.Opaque);
            LineBatch3D lineBatch = layer.LineBatch3D;

            // Failed results are skipped, so a miss draws nothing and the hit point and normal are
            // only read on success.
            if (hit.Succeeded)
            {
                lineBatch.DrawPoint(hit.Point, 0.1f, Color.Red);
                lineBatch.DrawLine(hit.Point, hit.Point + hit.Normal, Color.Blue);
            }
        }
    }
}
