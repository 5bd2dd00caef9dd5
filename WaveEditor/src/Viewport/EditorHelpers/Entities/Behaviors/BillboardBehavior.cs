/*
 * Fades a billboard out as the active 3D camera comes close. Each update measures the distance
 * from the entity to that camera, and inside DistanceAlpha units it sets the tint's red, green,
 * blue and alpha to one value proportional to that distance.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    using System;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    public class BillboardBehavior : Behavior
    {
        private const float DistanceAlpha = 5;

        [RequiredComponent]
        private Transform3D transform3d;

        [RequiredComponent]
        private Billboard billboard;

        public BillboardBehavior()
            : base("BillboardBehavior")
        {
        }

        protected override void Update(TimeSpan gameTime)
        {
            var camera = this.RenderManager.ActiveCamera3D;

            var distance = Vector3.Distance(this.transform3d.Position, camera.Position);

            if (distance < DistanceAlpha)
            {
                var color = Color.Black;
                // At distance 2.5 this gives (2.5 / 5) * 255 = 127 after truncation. At 5 or more
                // the branch is skipped, so the tint keeps whatever value it was last given.
                var alpha = (byte)((distance / DistanceAlpha) * 255);

                color.R = alpha;
                color.G = alpha;
                color.B = alpha;
                color.A = alpha;

                this.billboard.TintColor = color;
            }
        }
    }
}
