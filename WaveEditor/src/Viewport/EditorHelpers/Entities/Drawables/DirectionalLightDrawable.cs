/*
 * Draws a directional light helper as a short arrow. A unit shaft runs down the light's local -Y
 * axis, and two barbs sit near its tip. The arrow is placed and turned by the linked light's
 * Transform3D and colored with the light's color. The transform and properties are found through
 * FacadeEntityData inside Draw, and any frame that does the lookup draws nothing.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using Components;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    public class DirectionalLightDrawable : LightDrawable
    {
        private DirectionalLightProperties lightProperties;

        /// <summary>
        /// Arrow shape in local space: the tail is at the origin and the tip is one unit along -Y.
        /// The barbs sit 0.25 back from the tip and 0.1 to either side on X.
        /// </summary>
        private static Vector3 arrowPoint0 = Vector3.Zero;
        private static Vector3 arrowPoint1 = new Vector3(0, -1, 0);
        private static Vector3 arrowPoint2 = new Vector3(0.1f, -0.75f, 0);
        private static Vector3 arrowPoint3 = new Vector3(-0.1f, -0.75f, 0);

        public override void Draw(TimeSpan gameTime)
        {
            if (this.lightTransform != null && this.lightProperties != null)
            {
                // The light is not a Entity object, but is defined inside an entity
                // so the drawable is a child of this entity and we need to
                // use its own Transform

                this.lightColor = this.lightProperties.Color;

                var position = this.lightTransform.Position;
                var orientation = this.lightTransform.Orientation;

                Matrix positionMatrix;
                Matrix.CreateTranslation(ref position, out positionMatrix);

                Matrix orientationMatrix;
                Matrix.CreateFromQuaternion(ref orientation, out orientationMatrix);

                Matrix transformMatrix;
                // Orientation is multiplied before translation, so each arrow point is rotated
                // about the light and then moved to its position. Swapping the operands would also
                // rotate the position offset.
                Matrix.Multiply(ref orientationMatrix, ref positionMatrix, out transformMatrix);

                // With no rotation and position (2, 3, 0), the tip arrowPoint1 ends up at (2, 2,
                // 0).
                Vector3 point0 = Vector3.Transform(arrowPoint0, transformMatrix);
                Vector3 point1 = Vector3.Transform(arrowPoint1, transformMatrix);
                Vector3 point2 = Vector3.Transform(arrowPoint2, transformMatrix);
                Vector3 point3 = Vector3.Transform(arrowPoint3, transformMatrix);

                // The first call draws the shaft; the next two draw the barbs from the tip back
                // toward each side.
                this.layer.LineBatch3D.DrawLine(ref point0, ref point1, ref this.lightColor);
                this.layer.LineBatch3D.DrawLine(ref point1, ref point2, ref this.lightColor);
                this.layer.LineBatch3D.DrawLine(ref point1, ref point3, ref this.lightColor);
            }
            else
            {
                // Lookup is retried on each draw until both the transform and the
                // DirectionalLightProperties are found.
                var facadeData = this.Owner.FindComponent<FacadeEntityData>();

                if (facadeData != null && facadeData.OriginalEntity != null)
                {
                    var entity = facadeData.OriginalEntity;

                    this.lightTransform = entity.FindComponent<Transform3D>();
                    this.lightProperties = entity.FindComponent<DirectionalLightProperties>();
                }
            }
        }
    }
}
