/*
 * Wraps a Bullet generic six-degree-of-freedom constraint behind the engine's joint interface, for
 * any constraint type T derived from Generic6DofConstraint. Each property reads or writes the
 * native constraint held in the base class's joint field. The properties use that field without a
 * check, so the joint must already exist. The axis methods do check: without a joint, setters do
 * nothing and queries return 0, a zero vector or false. CreateJoint builds the constraint from the
 * definition's bodies and frames, anchoring it to a single body when BodyB is not a Bullet rigid
 * body.
 */
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public abstract class BulletAbstractGeneric6DofJoint3D<T, K, J> : 
        BulletJoint3D<T, K>
        where T : Generic6DofConstraint
        where K : GenericAbstract6DofJointDef3D<J>
        where J : IGeneric6DofJoint3D
    {

        public Vector3 AngularLowerLimit
        {
            get
            {
                return this.joint.AngularLowerLimit;
            }

            set
            {
                this.joint.AngularLowerLimit = value;
            }
        }

        public Vector3 AngularUpperLimit
        {
            get
            {
                return this.joint.AngularUpperLimit;
            }

            set
            {
                this.joint.AngularUpperLimit = value;
            }
        }

        public Vector3 LinearLowerLimit
        {
            get
            {
                return this.joint.LinearLowerLimit;
            }

            set
            {
                this.joint.LinearLowerLimit = value;
            }
        }

        public Vector3 LinearUpperLimit
        {
            get
            {
                return this.joint.LinearUpperLimit;
            }

            set
            {
                this.joint.LinearUpperLimit = value;
            }
        }

        public Matrix FrameOffsetA
        {
            get
            {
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

        /// <summary>
        /// The native flag enum is exposed as its raw integer value.
        /// </summary>
        public int Flags
        {
            get
            {
                return (int)this.joint.Flags;
            }
        }

        public bool UseFrameOffset
        {
            get
            {
                return this.joint.UseFrameOffset;
            }

            set
            {
                this.joint.UseFrameOffset = value;
            }
        }

        public bool UseLinearReferenceFrameA
        {
            get
            {
                return this.joint.UseLinearReferenceFrameA;
            }

            set
            {
                this.joint.UseLinearReferenceFrameA = value;
            }
        }

        public BulletAbstractGeneric6DofJoint3D(BulletSimulation3D simulation, K def) : base(simulation, def)
        {
        }

        public void SetAxis(Vector3 axis1, Vector3 axis2)
        {
            this.joint?.SetAxis(axis1, axis2);
        }

        public void SetFrames(Matrix frameA, Matrix frameB)
        {
            // Both frames go to the native setter by reference; nothing happens while the joint is
            // not created.
            this.joint?.SetFramesRef(ref frameA, ref frameB);
        }

        public void SetLimit(DOFType axis, float low, float high)
        {
            // DOFType is cast to the integer axis index that the native calls expect; the same
            // cast is used by the queries below.
            this.joint?.SetLimit((int)axis, low, high);
        }

        public float GetAngle(DOFType axisIndex)
        {
            if (this.joint != null)
            {
                return this.joint.GetAngle((int)axisIndex);
            }

            return 0;
        }

        public Vector3 GetAxis(DOFType axisIndex)
        {
            if (this.joint != null)
            {
                return this.joint.GetAxis((int)axisIndex);
            }

            return Vector3.Zero;
        }

        public bool IsLimited(DOFType axisIndex)
        {
            return this.joint != null
                ? this.joint.IsLimited((int)axisIndex)
                : false;
        }

        /// <summary>
        /// The false argument is Bullet's linear-reference-frame flag for the constructor used. The
        /// final "as T" gives null unless the created constraint is itself a T.
        /// </summary>
        protected override T CreateJoint()
        {
            Generic6DofConstraint joint = null;

            // BodyA is used without a null check, so the definition must supply a
            // BulletRigidBody3D there; BodyB may be null or another type.
            BulletRigidBody3D bodyA = this.def.BodyA as BulletRigidBody3D;
            BulletRigidBody3D bodyB = this.def.BodyB as BulletRigidBody3D;

            // Without a second rigid body, only BodyA and its frame are passed, which ties BodyA
            // to a fixed frame in the world.
            if (bodyB == null)
            {
                joint = new Generic6DofConstraint(bodyA.Body, this.def.AFrame, false);
            }
            else
            {
                joint = new Generic6DofConstraint(bodyA.Body, bodyB.Body, this.def.AFrame, this.def.BFrame, false);
            }

            return joint as T;
        }
    }
}
