/*
 * Wraps a Bullet fixed constraint that locks two rigid bodies together at the definition's frames,
 * exposing the frame offsets and letting the frames be set again later.
 */
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public class BulletFixedJoint3D : BulletJoint3D<FixedConstraint, FixedJointDef3D>, IFixedJoint3D
    {
        public Matrix FrameOffsetA
        {
            get
            {
                // Reads the native joint without a check, so it must already exist.
                return this.joint.FrameOffsetA;
            }
        }

        public Matrix FrameOffsetB
        {
            get
            {
                return this.joint.FrameOffsetB;
            }
        }

        public BulletFixedJoint3D(BulletSimulation3D simulation, FixedJointDef3D def) : base(simulation, def)
        {
        }

        public void SetFrames(Matrix frameA, Matrix frameB)
        {
            // Does nothing while the joint is not created.
            this.joint?.SetFrames(frameA, frameB);
        }

        protected override FixedConstraint CreateJoint()
        {
            FixedConstraint joint = null;

            BulletRigidBody3D bodyA = this.def.BodyA as BulletRigidBody3D;
            BulletRigidBody3D bodyB = this.def.BodyB as BulletRigidBody3D;

            // A fixed joint is only built between two rigid bodies; if BodyB is not a
            // BulletRigidBody3D, the result is null.
            if (bodyB != null)
            {
                joint = new FixedConstraint(bodyA.Body, bodyB.Body, this.def.AFrame, this.def.BFrame);
            }

            return joint;
        }
    }
}
