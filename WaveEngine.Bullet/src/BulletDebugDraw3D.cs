/*
 * Forwards Bullet's debug-drawing callbacks to whatever ISimulationDebugDraw3D is plugged into
 * ImplementationInstance, converting Bullet's Vector3 colors to engine Color values on the way.
 * While no implementation is set, IsActive is false and every callback is dropped through the
 * null-conditional calls.
 */
using BulletSharp;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    internal sealed class BulletDebugDraw3D : DebugDraw
    {
        // Fields
        private BulletSimulation3D simulation;
        /// <summary>
        /// Scratch color reused by each draw call so it can be passed by ref; it is overwritten on
        /// every call, so its value only means something during that call.
        /// </summary>
        private Color auxColor;

        public ISimulationDebugDraw3D ImplementationInstance;

        // Properties
        public bool IsActive
        {
            get { return this.ImplementationInstance != null; }
        }

        #region Overridden properties

        /// <summary>
        /// Bullet reads this mode to choose which debug primitives to emit; here it is only a
        /// stored value.
        /// </summary>
        public override BulletSharp.DebugDrawModes DebugMode
        {
            get; set;
        }

        #endregion

        //  Constructor
        public BulletDebugDraw3D(BulletSimulation3D simulation)
        {
            this.simulation = simulation;
        }

        #region Overridden Methods

        public override void Draw3dText(ref Vector3 location, string textString)
        {
            this.ImplementationInstance?.Draw3dText(ref location, textString);
        }

        public override void DrawLine(ref Vector3 from, ref Vector3 to, ref Vector3 color)
        {
            this.auxColor = Color.FromVector3(ref color);
            this.ImplementationInstance?.DrawLine(ref from, ref to, ref this.auxColor);
        }

        public override void ReportErrorWarning(string warningString)
        {
            this.ImplementationInstance?.ReportErrorWarning(warningString);
        }

        /// <summary>
        /// Approximates a sphere with three circles of the same radius: one in the transform's own
        /// frame, then that circle turned a quarter turn about Y and about X, giving three
        /// perpendicular rings.
        /// </summary>
        public override void DrawSphere(float radius, ref Matrix transform, ref Vector3 color)
        {
            this.auxColor = Color.FromVector3(ref color);
            this.ImplementationInstance?.DrawCircle(radius, ref transform, ref this.auxColor);
            Matrix ballTransform = Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2) * transform;
            this.ImplementationInstance?.DrawCircle(radius, ref ballTransform, ref this.auxColor);

            ballTransform = Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.PiOver2) * transform;
            this.ImplementationInstance?.DrawCircle(radius, ref ballTransform, ref this.auxColor);

        }

        #endregion
    }
}
