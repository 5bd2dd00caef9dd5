using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Removal of the joint of a 3D joint component.
    /// </summary>
    public abstract partial class Joint3D<T, K>
    {
        /// <summary>
        /// Removes the joint from the simulation. Nothing happens while no joint exists.
        /// </summary>
        protected void RemoveJoint()
        {
            if (this.joint == null)
            {
                return;
            }

            this.joint.OnBroke -= this.OnInternalBroke;

            if (this.Owner != null && this.Owner.Scene != null)
            {
                this.Owner.Scene.PhysicsManager.Simulation3D.RemoveJoint(this.joint);
            }

            this.joint = default(T);
        }
    }
}
