/*
 * Exposes the force and torque a joint's solver applied to each body. Every access reads them from
 * the native constraint's feedback rather than caching them, so they reflect the latest step only
 * while feedback is enabled.
 */
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;


namespace WaveEngine.Bullet
{
    public class BulletJointFeedback3D : IJointFeedback3D
    {
        private BulletJoint3D joint;


        public Vector3 AppliedForceBodyA => this.joint.Joint.JointFeedback.AppliedForceBodyA;
        public Vector3 AppliedTorqueBodyA => this.joint.Joint.JointFeedback.AppliedTorqueBodyA;
        public Vector3 AppliedForceBodyB => this.joint.Joint.JointFeedback.AppliedForceBodyB;
        public Vector3 AppliedTorqueBodyB => this.joint.Joint.JointFeedback.AppliedTorqueBodyB;

        public BulletJointFeedback3D(BulletJoint3D joint)
        {
            this.joint = joint;
        }
    }
}
