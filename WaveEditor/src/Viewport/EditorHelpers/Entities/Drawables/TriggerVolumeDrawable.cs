/*
 * Helper drawable for a trigger volume. On each draw, until the collider is found, it looks up the
 * BoxCollider3D of the entity linked through FacadeEntityData. It inherits LightDrawable's layer
 * but draws no lines itself.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using Components;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Physics3D;

    public class TriggerVolumeDrawable : LightDrawable
    {
        private BoxCollider3D boxCollider;

        public override void Draw(TimeSpan gameTime)
        {
            if (this.boxCollider == null)
            {
                var facadeData = this.Owner.FindComponent<FacadeEntityData>();

                if (facadeData != null && facadeData.OriginalEntity != null)
                {
                    var entity = facadeData.OriginalEntity;

                    this.boxCollider = entity.FindComponent<BoxCollider3D>();
                }
            }
        }
    }
}
