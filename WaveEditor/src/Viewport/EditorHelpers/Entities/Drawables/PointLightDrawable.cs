namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using Components;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws a wire sphere at the light position, with a radius equal to the light's range.
    /// </summary>
    public class PointLightDrawable : LightDrawable
    {
        private PointLightProperties lightProperties;
        private BoundingSphere sphere;

        public override void Draw(TimeSpan gameTime)
        {
            if (this.lightTransform != null && this.lightProperties != null)
            {
                // The light is not a Entity object, but is defined inside an entity
                // so the drawable is a child of this entity and we need to
                // use its own Transform
                this.sphere.Center = this.lightTransform.Position;
                this.sphere.Radius = this.lightProperties.LightRange;
                this.lightColor = this.lightProperties.Color;
                this.layer.LineBatch3D.DrawBoundingSphere(ref this.sphere, ref this.lightColor);
            }
            else
            {
                // Looks up the light on the facade's entity until it is found; nothing is drawn on
                // that frame.
                var facadeData = this.Owner.FindComponent<FacadeEntityData>();

                if (facadeData != null && facadeData.OriginalEntity != null)
                {
                    var entity = facadeData.OriginalEntity;

                    this.lightTransform = entity.FindComponent<Transform3D>();
                    this.lightProperties = entity.FindComponent<PointLightProperties>();
                }
            }
        }
    }
}
