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
    /// Ray sample to test the performance of the ray test.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class RayEmitter : Behavior
    {
        [RequiredComponent]
        private Transform3D transform;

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
        /// Gets or sets the force for apply to manifold.
        /// </summary>
        [DataMember]
        public float Force { get; set; }

        /// <summary>
        /// Defines the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.Distance = 10.0f;
            // Sets the low sixteen category bits, so by default the ray tests every category the
            // editor exposes.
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
            var position = this.transform.Position;
            Vector3 forward = this.transform.WorldTransform.Forward;
            // The ray needs a unit direction so that Distance and ray.GetPoint measure in meters.
            forward.Normalize();

            var ray = new Ray(position, forward);

            if (this.All)
            {
                var results = new List<HitResult3D>();
                // A fresh list each frame, so hits from earlier frames never carry over into this
                // one.
                this.Owner.Scene.PhysicsManager.Simulation3D.RayCastAll(ref ray, this.Distance, results, this.Mask);

                foreach (var hit in results)
                {
                    this.DrawHit(hit);
                }
            }
            else
            {
                var result = this.Owner.Scene.PhysicsManager.Simulation3D.RayCast(ref ray, this.Distance, this.Mask);
                this.DrawHit(result);
            }

            var lineColor = Color.Black;
            var layer = this.RenderManager.FindLayer(DefaultLayers.Opaque);
            var lineBatch = layer.LineBatch3D;
            // Ends at the ray's maximum reach, which shows the tested range rather than the hit
            // point.
            lineBatch.DrawLine(position, ray.GetPoint(this.Distance), lineColor);
        }

        /// <summary>
        /// Draws a RayHit.
        /// </summary>
        /// <param name="hit">The RayHit.</param>
        private void DrawHit(HitResult3D hit)
        {
            if (hit.Succeeded)
            {
                // Only bodies that expose IRigidBody3D get pushed; other hit bodies are still
                // drawn.
                var rigidBody = hit.PhysicBody as IRigidBody3D;
                if (rigidBody != null)
                {
                    // The cast result is used without a null check, so any rigid body whose user
                    // data is not a RigidBody3D fails here.
                    var bodyUserData = rigidBody.UserData as RigidBody3D;
                    // Force is unset in DefaultValues and so starts at zero, which pushes nothing
                    // until it is given a value.
                    bodyUserData.ApplyForceAtPosition(this.transform.WorldTransform.Forward * this.Force, hit.Point);
                }

                var layer = this.RenderManager.FindLayer(DefaultLayers.Opaque);
                LineBatch3D lineBatch = layer.LineBatch3D;
                lineBatch.DrawPoint(hit.Point, 0.1f, Color.Red);
                lineBatch.DrawLine(hit.Point, hit.Point + hit.Normal, Color.Blue);
            }
        }
    }
}
