/*
 * Keeps a 2D entity's scale proportional to the scale of the camera entity named viewportCamera2D,
 * measured against that camera's X scale when this behavior resolved its dependencies.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    using System;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    public class DotBehavior : Behavior
    {
        /// <summary>
        /// Shared counter appended to the behavior name so each instance gets a distinct name.
        /// </summary>
        private static int instance = 0;

        [RequiredComponent]
        private Transform2D transform2D;
        private Transform2D cameraTransform;
        private float initialZoom;

        public DotBehavior()
            : base("DotBehavior" + instance++)
        {
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            var cameraEntity = this.Owner.Scene.EntityManager.Find("viewportCamera2D");

            if (cameraEntity != null)
            {
                this.cameraTransform = cameraEntity.FindComponent<Transform2D>();

                // Only the X component is kept as the baseline, and it stays 0 if the camera
                // entity is not found.
                this.initialZoom = cameraTransform.Scale.X;
            }
        }

        protected override void Update(TimeSpan gameTime)
        {
            if (this.transform2D != null && this.cameraTransform != null)
            {
                // With a baseline of 0.5 and a camera scale of (1, 1), the dot's scale becomes (2,
                // 2).
                var newScale = this.cameraTransform.Scale / this.initialZoom;

                // The scale is assigned only when it differs, so an unchanged zoom leaves the
                // transform untouched.
                if (this.transform2D.Scale != newScale)
                {
                    this.transform2D.Scale = newScale;
                }
            }
        }
    }
}
