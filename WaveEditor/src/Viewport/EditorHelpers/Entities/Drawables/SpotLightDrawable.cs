/*
 * Draws a spot light helper as a cone. Four lines run from the light's position to points on the
 * rim of the cone's base, and a circle marks the base. The cone is sized from the light's range
 * and cone angle and placed by the linked light's Transform3D. The transform and properties are
 * looked up through FacadeEntityData inside Draw, and nothing is drawn until both are found.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using Components;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    public class SpotLightDrawable : LightDrawable
    {
        private SpotLightProperties lightProperties;

        public override void Draw(TimeSpan gameTime)
        {
            if (this.lightTransform != null && this.lightProperties != null)
            {
                // Light is a child of another Entity so its transform
                // depends on the parent Entity transform
                // so, we need to draw in local coords:
                // We create a TranslationMatrix using the localposition of the channel
                // and an OrientationMatrix using the orientation of the parent entity
                // and multiply them

                this.lightColor = this.lightProperties.Color;

                var position = this.lightTransform.Position;
                var orientation = this.lightTransform.Orientation;

                Matrix positionMatrix;
                Matrix.CreateTranslation(ref position, out positionMatrix);

                Matrix orientationMatrix;
                Matrix.CreateFromQuaternion(ref orientation, out orientationMatrix);

                Matrix transformMatrix;
                // Orientation is multiplied before translation, so the cone's local points are
                // rotated about the light and then moved to its position.
                Matrix.Multiply(ref orientationMatrix, ref positionMatrix, out transformMatrix);

                var lightRange = this.lightProperties.LightRange;
                var lightConeAngle = this.lightProperties.LightConeAngle;

                // Math.Tan takes radians. A cone angle of pi/2 and a range of 10 give tan(pi/4) *
                // 10 = 10 as the base radius.
                var radius = (float)(Math.Tan(lightConeAngle / 2.0f) * lightRange);
                // The cone points down local -Y. Its base center is one range away, with rim
                // points at plus and minus radius on X and Z.
                var baseCenter = new Vector3(0, -lightRange, 0);
                var point1 = new Vector3(-radius, -lightRange, 0);
                var point2 = new Vector3(radius, -lightRange, 0);
                var point3 = new Vector3(0, -lightRange, -radius);
                var point4 = new Vector3(0, -lightRange, radius);

                baseCenter = Vector3.Transform(baseCenter, transformMatrix);
                point1 = Vector3.Transform(point1, transformMatrix);
                point2 = Vector3.Transform(point2, transformMatrix);
                point3 = Vector3.Transform(point3, transformMatrix);
                point4 = Vector3.Transform(point4, transformMatrix);

                // The circle's matrix combines the light's orientation, an extra quarter turn
                // about X, and a move to the transformed base center. The circle is therefore
                // drawn around baseCenter, with Vector3.Zero as its local center.
                var circleRotation = Matrix.CreateFromQuaternion(this.lightTransform.Orientation * Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.PiOver2));
                positionMatrix = Matrix.CreateTranslation(baseCenter);
                var circleMatrix = Matrix.Multiply(circleRotation, positionMatrix);

                // The cone's sides start at the light properties' position and end at the four
                // transformed rim points.
                this.layer.LineBatch3D.DrawLine(this.lightProperties.Position, point1, this.lightColor);
                this.layer.LineBatch3D.DrawLine(this.lightProperties.Position, point2, this.lightColor);
                this.layer.LineBatch3D.DrawLine(this.lightProperties.Position, point3, this.lightColor);
                this.layer.LineBatch3D.DrawLine(this.lightProperties.Position, point4, this.lightColor);
                this.layer.LineBatch3D.DrawCircle(Vector3.Zero, radius, circleMatrix, this.lightColor);
            }
            else
            {
                // Lookup is retried on each draw until both the transform and the
                // SpotLightProperties are found.
                var facadeData = this.Owner.FindComponent<FacadeEntityData>();

                if (facadeData != null && facadeData.OriginalEntity != null)
                {
                    var entity = facadeData.OriginalEntity;

                    this.lightTransform = entity.FindComponent<Transform3D>();
                    this.lightProperties = entity.FindComponent<SpotLightProperties>();
                }
            }
        }
    }
}
