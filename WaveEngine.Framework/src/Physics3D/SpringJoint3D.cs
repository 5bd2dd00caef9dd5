/*
 * Spring joint built on the generic six-degree-of-freedom joint, adding a spring to each of three
 * translation axes and three rotation axes. Each axis has four settings: an enabled flag, an
 * equilibrium point, a stiffness and a damping. These are held in four parallel six-entry arrays
 * that the editor shows as grouped properties. Each setter writes its array slot and, when the
 * physics joint exists, forwards the value at once. InitJoint pushes all 24 stored values to a
 * newly created joint. FillJointDef adds nothing, so spring settings reach the physics side only
 * through these two paths.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class SpringJoint3D : GenericAbstract6DofJoint3D<IGeneric6DofSpringJoint3D, Generic6DofSpringJointDef3D>
    {
        /// <summary>
        /// One flag per degree of freedom. Indices 0 to 2 are translation X, Y, Z and indices 3 to
        /// 5 are rotation X, Y, Z. All four arrays share this layout and must hold six entries,
        /// since every property reads a fixed index.
        /// </summary>
        [DataMember]
        private bool[] springEnabled;

        /// <summary>
        /// Editor toggle with tag 5. The equilibrium, stiffness and damping properties for
        /// translation X attach to tag 5 with value true, which groups them under this toggle. The
        /// flag is stored before any joint call, so a value set early is applied later by
        /// InitJoint.
        /// </summary>
        [RenderProperty(Tag = 5)]
        public bool UseSpringTranslationX
        {
            get
            {
                return this.springEnabled[0];
            }

            set
            {
                this.springEnabled[0] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.TranslationX, value);
                }
            }
        }

        /// <summary>
        /// Rest position per degree of freedom, passed unchanged to SetEquilibriumPoint. It
        /// defaults to 0 for all six axes.
        /// </summary>
        [DataMember]
        private float[] equilibriumPoint;

        /// <summary>
        /// Writes slot 0 and, when the joint exists, calls SetEquilibriumPoint with
        /// DOFType.TranslationX. The other equilibrium properties follow the same pattern with
        /// their own index.
        /// </summary>
        [RenderProperty(AttatchToTag = 5, AttachToValue = true)]
        public float EquilibriumPointTranslationX
        {
            get
            {
                return this.equilibriumPoint[0];
            }

            set
            {
                this.equilibriumPoint[0] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.TranslationX, value);
                }
            }
        }

        /// <summary>
        /// Stiffness per degree of freedom, defaulting to 0 for all six. A spring that is enabled
        /// without setting stiffness is sent 0.
        /// </summary>
        [DataMember]
        private float[] springStiffness;

        /// <summary>
        /// Forwards through SetStiffness only while a joint exists. Before that, only the array
        /// slot changes.
        /// </summary>
        [RenderProperty(AttatchToTag = 5, AttachToValue = true)]
        public float SpringStiffnessTranslationX
        {
            get
            {
                return this.springStiffness[0];
            }

            set
            {
                this.springStiffness[0] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.TranslationX, value);
                }
            }
        }

        /// <summary>
        /// Damping per degree of freedom. It is the only array whose default is not its type
        /// default, because every entry starts at 1.0.
        /// </summary>
        [DataMember]
        private float[] springDamping;

        /// <summary>
        /// Writes slot 0 and forwards through SetDamping for TranslationX when the joint exists.
        /// </summary>
        [RenderProperty(AttatchToTag = 5, AttachToValue = true)]
        public float SpringDampingTranslationX
        {
            get
            {
                return this.springDamping[0];
            }

            set
            {
                this.springDamping[0] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.TranslationX, value);
                }
            }
        }

        /// <summary>
        /// Same pattern as translation X, with index 1 and tag 6. The array slot is written before
        /// the joint, if any, is told through EnableSpring.
        /// </summary>
        [RenderProperty(Tag = 6)]
        public bool UseSpringTranslationY
        {
            get
            {
                return this.springEnabled[1];
            }

            set
            {
                this.springEnabled[1] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.TranslationY, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 6, AttachToValue = true)]
        public float EquilibriumPointTranslationY
        {
            get
            {
                return this.equilibriumPoint[1];
            }

            set
            {
                this.equilibriumPoint[1] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.TranslationY, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 6, AttachToValue = true)]
        public float SpringStiffnessTranslationY
        {
            get
            {
                return this.springStiffness[1];
            }

            set
            {
                this.springStiffness[1] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.TranslationY, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 6, AttachToValue = true)]
        public float SpringDampingTranslationY
        {
            get
            {
                return this.springDamping[1];
            }

            set
            {
                this.springDamping[1] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.TranslationY, value);
                }
            }
        }

        /// <summary>
        /// Translation Z uses index 2 and tag 7, and closes the translation group.
        /// </summary>
        [RenderProperty(Tag = 7)]
        public bool UseSpringTranslationZ
        {
            get
            {
                return this.springEnabled[2];
            }

            set
            {
                this.springEnabled[2] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.TranslationZ, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 7, AttachToValue = true)]
        public float EquilibriumPointTranslationZ
        {
            get
            {
                return this.equilibriumPoint[2];
            }

            set
            {
                this.equilibriumPoint[2] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.TranslationZ, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 7, AttachToValue = true)]
        public float SpringStiffnessTranslationZ
        {
            get
            {
                return this.springStiffness[2];
            }

            set
            {
                this.springStiffness[2] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.TranslationZ, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 7, AttachToValue = true)]
        public float SpringDampingTranslationZ
        {
            get
            {
                return this.springDamping[2];
            }

            set
            {
                this.springDamping[2] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.TranslationZ, value);
                }
            }
        }

        /// <summary>
        /// Rotation settings start at index 3 and tag 8. Index 3 pairs with DOFType.RotationX both
        /// here and in the InitJoint loop.
        /// </summary>
        [RenderProperty(Tag = 8)]
        public bool UseSpringRotationX
        {
            get
            {
                return this.springEnabled[3];
            }

            set
            {
                this.springEnabled[3] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.RotationX, value);
                }
            }
        }

        /// <summary>
        /// No converter is attached to this property, so the editor shows the stored value as it
        /// is.
        /// </summary>
        [RenderProperty(AttatchToTag = 8, AttachToValue = true)]
        public float EquilibriumPointRotationX
        {
            get
            {
                return this.equilibriumPoint[3];
            }

            set
            {
                this.equilibriumPoint[3] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.RotationX, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 8, AttachToValue = true)]
        public float SpringStiffnessRotationX
        {
            get
            {
                return this.springStiffness[3];
            }

            set
            {
                this.springStiffness[3] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.RotationX, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 8, AttachToValue = true)]
        public float SpringDampingRotationX
        {
            get
            {
                return this.springDamping[3];
            }

            set
            {
                this.springDamping[3] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.RotationX, value);
                }
            }
        }

        /// <summary>
        /// Rotation Y uses index 4 and tag 9.
        /// </summary>
        [RenderProperty(Tag = 9)]
        public bool UseSpringRotationY
        {
            get
            {
                return this.springEnabled[4];
            }

            set
            {
                this.springEnabled[4] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.RotationY, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 9, AttachToValue = true)]
        public float EquilibriumPointRotationY
        {
            get
            {
                return this.equilibriumPoint[4];
            }

            set
            {
                this.equilibriumPoint[4] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.RotationY, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 9, AttachToValue = true)]
        public float SpringStiffnessRotationY
        {
            get
            {
                return this.springStiffness[4];
            }

            set
            {
                this.springStiffness[4] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.RotationY, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 9, AttachToValue = true)]
        public float SpringDampingRotationY
        {
            get
            {
                return this.springDamping[4];
            }

            set
            {
                this.springDamping[4] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.RotationY, value);
                }
            }
        }

        /// <summary>
        /// Rotation Z uses index 5 and tag 10, the last slot of every array.
        /// </summary>
        [RenderProperty(Tag = 10)]
        public bool UseSpringRotationZ
        {
            get
            {
                return this.springEnabled[5];
            }

            set
            {
                this.springEnabled[5] = value;
                if (this.joint != null)
                {
                    this.joint.EnableSpring(DOFType.RotationZ, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 10, AttachToValue = true)]
        public float EquilibriumPointRotationZ
        {
            get
            {
                return this.equilibriumPoint[5];
            }

            set
            {
                this.equilibriumPoint[5] = value;
                if (this.joint != null)
                {
                    this.joint.SetEquilibriumPoint(DOFType.RotationZ, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 10, AttachToValue = true)]
        public float SpringStiffnessRotationZ
        {
            get
            {
                return this.springStiffness[5];
            }

            set
            {
                this.springStiffness[5] = value;
                if (this.joint != null)
                {
                    this.joint.SetStiffness(DOFType.RotationZ, value);
                }
            }
        }

        [RenderProperty(AttatchToTag = 10, AttachToValue = true)]
        public float SpringDampingRotationZ
        {
            get
            {
                return this.springDamping[5];
            }

            set
            {
                this.springDamping[5] = value;
                if (this.joint != null)
                {
                    this.joint.SetDamping(DOFType.RotationZ, value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpringJoint3D" /> class.
        /// </summary>
        public SpringJoint3D()
        {
        }

        /// <summary>
        /// Creates the four six-entry arrays that every indexed property reads, then fills them
        /// with starting values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.springEnabled = new bool[6];
            this.equilibriumPoint = new float[6];
            this.springStiffness = new float[6];
            this.springDamping = new float[6];

            // The false and 0f assignments match the values a new array already holds, so only
            // damping differs from a freshly created array.
            for (int i = 0; i < 6; i++)
            {
                this.springEnabled[i] = false;
                this.equilibriumPoint[i] = 0f;
                this.springStiffness[i] = 0f;
                this.springDamping[i] = 1.0f;
            }           
        }

        /// <summary>
        /// Announces the initialize.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Runs after base.InitJoint, which the loop relies on to have set this.joint. It then
        /// replays every stored spring setting onto the new joint, covering values set while no
        /// joint existed.
        /// </summary>
        protected override void InitJoint()
        {
            base.InitJoint();

            for (int i = 0; i < 6; i++)
            {
                // Index i is passed as (DOFType)i, so this loop matches the named properties only
                // while the enum values of TranslationX through RotationZ are 0 to 5 in that
                // order.
                this.joint.EnableSpring((DOFType)i, this.springEnabled[i]);
                this.joint.SetEquilibriumPoint((DOFType)i, this.equilibriumPoint[i]);
                this.joint.SetStiffness((DOFType)i, this.springStiffness[i]);
                this.joint.SetDamping((DOFType)i, this.springDamping[i]);
            }
        }

        /// <summary>
        /// Returns the base definition result unchanged. The spring settings are applied after the
        /// joint exists, in InitJoint.
        /// </summary>
        protected override bool FillJointDef(Generic6DofSpringJointDef3D jointDef)
        {
            bool result = base.FillJointDef(jointDef);


            return result;
        }
    }
}
