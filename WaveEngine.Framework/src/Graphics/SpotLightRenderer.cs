/*
 * Adds debug geometry for a spot light: four lines from the light position to points on the rim of
 * the cone's base, and a circle at that base. Draw and Dispose are empty, so nothing else is
 * drawn. The geometry is computed from the transform's position and orientation together with the
 * cone angle, range and color held by the required SpotLightProperties component.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class SpotLightRenderer : Drawable3D
    {
        /// <summary>
        /// A static counter shared by all instances. It is appended to the base name, so each
        /// renderer built gets a different name.
        /// </summary>
        private static int instances = 0;

        [RequiredComponent]
        private Transform3D transform = null;

        [RequiredComponent]
        public SpotLightProperties SpotLightProperties;

        public SpotLightRenderer()
            : base("SpotLightRenderer" + instances++)
        {
        }

        protected override void DefaultValues()
        {
            base.DefaultValues();
        }

        public override void Draw(TimeSpan gameTime)
        {
        }

        protected internal override void Dispose(bool disposing)
        {
        }

        protected override void DrawDebugLines()
        {
            // Draw SpotLight
            Color color = this.SpotLightProperties.Color;
            Matrix translationMatrix = Matrix.Identity, rotationYX = Matrix.Identity, world;
            Vector3 spotLightDirection = this.transform.Position;
            Quaternion lightOrientation = this.transform.Orientation;
            Matrix.CreateTranslation(ref spotLightDirection, out translationMatrix);
            Matrix.CreateFromQuaternion(ref lightOrientation, out rotationYX);
            // The world matrix here is rotation then translation, with no scale, so the points
            // below are given in true range units.
            Matrix.Multiply(ref rotationYX, ref translationMatrix, out world);

            // This is the base radius, not the doubled diameter SpotLightProperties.Draw uses for
            // its mesh. For example, a 45° angle and range 20 give ≈ 8.28.
            float radius = (float)(Math.Tan(this.SpotLightProperties.LightConeAngle / 2.0f) * this.SpotLightProperties.LightRange);
            Vector3 unitY, circAxis1, circAxis2, circAxis3, circAxis4;
            // The base center and four rim points on the ±X and ±Z sides, all one range along
            // local down, are moved into world space by the same matrix.
            unitY = new Vector3(0, -this.SpotLightProperties.LightRange, 0);
            circAxis1 = new Vector3(-radius, -this.SpotLightProperties.LightRange, 0);
            circAxis2 = new Vector3(radius, -this.SpotLightProperties.LightRange, 0);
            circAxis3 = new Vector3(0, -this.SpotLightProperties.LightRange, -radius);
            circAxis4 = new Vector3(0, -this.SpotLightProperties.LightRange, radius);
            unitY = Vector3.Transform(unitY, world);
            circAxis1 = Vector3.Transform(circAxis1, world);
            circAxis2 = Vector3.Transform(circAxis2, world);
            circAxis3 = Vector3.Transform(circAxis3, world);
            circAxis4 = Vector3.Transform(circAxis4, world);

            // The circle's matrix combines the light orientation with a quarter turn about X and
            // then translates it to the transformed base center.
            Matrix rotation = Matrix.CreateFromQuaternion(this.transform.Orientation * Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.PiOver2));
            translationMatrix = Matrix.CreateTranslation(unitY);
            Matrix worldCircle = Matrix.Multiply(rotation, translationMatrix);

            // Debug lines
            this.RenderManager.LineBatch3D.DrawLine(this.SpotLightProperties.Position, circAxis1, color);
            this.RenderManager.LineBatch3D.DrawLine(this.SpotLightProperties.Position, circAxis2, color);
            this.RenderManager.LineBatch3D.DrawLine(this.SpotLightProperties.Position, circAxis3, color);
            this.RenderManager.LineBatch3D.DrawLine(this.SpotLightProperties.Position, circAxis4, color);

            // The circle is given at the origin with the base radius, and worldCircle places it at
            // the cone's base.
            this.RenderManager.LineBatch3D.DrawCircle(Vector3.Zero, radius, worldCircle, color);
        }
    }
}
