/*
 * Closes the six-degree-of-freedom base joint over IGeneric6DofJoint3D and Generic6DofJointDef3D;
 * all frame and limit handling comes from GenericAbstract6DofJoint3D.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class Generic6DofJoint3D : GenericAbstract6DofJoint3D<IGeneric6DofJoint3D, Generic6DofJointDef3D>
    {
        public Generic6DofJoint3D()
            : base()
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
        }
    }
}
